namespace ZenvoVo.Core
{
    /// <summary>
    /// A model that the printer exchanges as raw bytes. Each model has a matching
    /// <see cref="BaseModelParser{T}"/> that turns the printer's bytes back into the model.
    /// </summary>
    public interface IParseable
    {
        /// <summary>
        /// Serializes the model to the bytes the printer stores.
        /// </summary>
        byte[] Serialize();
    }
}
