namespace ZenvoVo.Reliance.Configuration
{
    /// <summary>
    /// The three further duplicate keyword slots of the Sentry 2 module.
    /// </summary>
    public class Sentry2DuplicateWrapperConfig
    {
        public Sentry2MultiDuplicateConfig[] Sentry2MultiDuplicateConfigs { get; set; } = new Sentry2MultiDuplicateConfig[3];
    }
}
