using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace ZenvoVo.Core
{
    /// <summary>
    /// Finds and creates the parser of a model. Parsers are usually internal, often nested in
    /// their model and live in the model's assembly, so they are found by reflection.
    /// </summary>
    public class ParserFactory
    {
        private readonly ConcurrentDictionary<Type, Type> _parsers = new();

        public static ParserFactory Instance { get; } = new();

        public BaseModelParser<T> Create<T>()
        {
            var parserType = _parsers.GetOrAdd(typeof(T), FindParser);
            return (BaseModelParser<T>)Activator.CreateInstance(parserType, nonPublic: true);
        }

        private static Type FindParser(Type model)
        {
            var wanted = typeof(BaseModelParser<>).MakeGenericType(model);
            var assemblies = new[] { model.Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies()).Distinct();

            foreach (var assembly in assemblies)
            {
                var found = LoadableTypes(assembly).FirstOrDefault(t => !t.IsAbstract && wanted.IsAssignableFrom(t));
                if (found != null)
                    return found;
            }

            throw new InvalidOperationException($"No parser found for {model.FullName}");
        }

        private static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }
}
