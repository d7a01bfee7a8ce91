using ZenvoVo.Core.Transport;

namespace ZenvoVo.Core
{
    /// <summary>
    /// A printer setting: the command that reads it, the command that writes <see cref="Value"/>
    /// and how the reply to the read command is turned into a value.
    /// </summary>
    public interface IConfigurable<T>
    {
        T DefaultValue { get; }

        T Value { get; set; }

        byte[] Getter { get; }

        byte[] Setter { get; }

        T ReadGetResponse(IPacket resp);
    }
}
