using ZenvoVo.Core;

namespace ZenvoVo.Reliance.Configuration
{
    /// <summary>
    /// One of the further duplicate keywords of the Sentry 2 module; id is its slot (0 to 2).
    /// </summary>
    public class Sentry2MultiDuplicateConfig : Sentry2DuplicateConfig
    {
        public int id { get; set; }

        internal class Sentry2MultiDuplicateConfigParser : BaseModelParser<Sentry2MultiDuplicateConfig>
        {
            public override Sentry2MultiDuplicateConfig Parse(byte[] data)
            {
                if (data is null)
                    return null;

                return new Sentry2MultiDuplicateConfig { DuplicateKeyword = data.ByteArrayToASCIIString().Trim('\0') };
            }
        }
    }
}
