using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;
using ZenvoVo.Reliance.Commands;
using ZenvoVo.Reliance.Configuration;
using ZenvoVo.Reliance.Configuration.Configurables;

namespace ZenvoVo.Reliance
{
    public partial class ReliancePrinter
    {
        /// <summary>
        /// The logos (PNG, base64) that go into a configuration file with the settings; loading a
        /// file puts its logos here for the caller to store.
        /// </summary>
        public List<string> Base64Logos { get; set; } = new();

        /// <summary>
        /// A configuration file: for each setting the command that writes it back (hex bytes), and
        /// the logos.
        /// </summary>
        private class ConfigurationFile
        {
            public Dictionary<string, string> Settings { get; set; }
            public List<string> Base64Logos { get; set; }
        }

        /// <summary>
        /// Reads every setting the printer can give back into a configuration file (JSON) that also
        /// holds Base64Logos. An empty file when the printer gave none.
        /// </summary>
        public Task<BinaryFile> ReadConfigurationAsync()
        {
            return Task.Run(() =>
            {
                var settings = new Dictionary<string, string>();
                foreach (var (name, readSetter) in ConfigurationSettings())
                {
                    var setter = readSetter();
                    if (setter != null)
                        settings[name] = BitConverter.ToString(setter);
                }

                if (settings.Count == 0)
                    return BinaryFile.From(new byte[0]);

                var file = new ConfigurationFile { Settings = settings, Base64Logos = Base64Logos ?? new List<string>() };
                return BinaryFile.From(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(file, Formatting.Indented)));
            });
        }

        /// <summary>
        /// Writes each setting of a configuration file and saves them. Gives SUCCESS when all took,
        /// BUFFER_TOO_SMALL with the names of those the printer refused, PARSE_ERROR for a file that
        /// is no configuration and COMMAND_SECURITY_ERROR, writing nothing, while the printer is in
        /// protected mode. The file's logos are put in Base64Logos.
        /// </summary>
        public Task<Tuple<ReturnCode, IEnumerable<string>>> WriteConfigurationWithErrorsAsync(BinaryFile file)
        {
            return Task.Run(() =>
            {
                ConfigurationFile config;
                try
                {
                    config = JsonConvert.DeserializeObject<ConfigurationFile>(Encoding.UTF8.GetString(file.GetData()));
                }
                catch (JsonException e)
                {
                    Log.ErrorFormat("Not a configuration file: {0}", e.Message);
                    config = null;
                }

                if (config?.Settings == null)
                    return Tuple.Create(ReturnCode.PARSE_ERROR, Enumerable.Empty<string>());

                if (GetConfigurable(new ProtectedModeConfigurable()))
                    return Tuple.Create(ReturnCode.COMMAND_SECURITY_ERROR, Enumerable.Empty<string>());

                var failed = config.Settings.Where(s => WriteSetting(s.Value) != ReturnCode.SUCCESS).Select(s => s.Key).ToList();
                Base64Logos = config.Base64Logos ?? new List<string>();

                var saved = SaveRAMConfig();
                if (saved != ReturnCode.SUCCESS)
                    return Tuple.Create(saved, (IEnumerable<string>)failed);

                return Tuple.Create(failed.Count == 0 ? ReturnCode.SUCCESS : ReturnCode.BUFFER_TOO_SMALL, (IEnumerable<string>)failed);
            });
        }

        /// <summary>
        /// Sends a stored write command; only writes of the printer's settings are sent.
        /// </summary>
        private ReturnCode WriteSetting(string hex)
        {
            byte[] command;
            try
            {
                command = hex.Split('-').Select(b => Convert.ToByte(b, 16)).ToArray();
            }
            catch (FormatException)
            {
                return ReturnCode.PARSE_ERROR;
            }

            return SettingCommand.All.Any(s => s.IsSetter(command)) ? ToReturnCode(Send(command)) : ReturnCode.INVALID_VALUE;
        }

        /// <summary>
        /// Each setting of a configuration, with a call that reads it from the printer and gives the
        /// command that writes it back (null when it could not be read).
        /// </summary>
        private IEnumerable<(string Name, Func<byte[]> ReadSetter)> ConfigurationSettings()
        {
            yield return Read("CustomCpi", new CustomCpiConfigurable());
            yield return Read("EscPosFontScaling", new EscPosFontScalingConfigurable());
            yield return Read("Font", new FontConfigurable());
            yield return Read("Rs232", new Rs232Configurable());
            yield return Read("XonXoff", new XonXoffConfigurable());
            foreach (var setting in Enum.GetValues<PrintSetting>())
                yield return Read($"PrintSetting {setting}", new PrintSettingConfigurable(setting));
            foreach (var mode in Enum.GetValues<BezelModes>())
                yield return Read($"Bezel {mode}", new BezelConfigurable { Mode = mode });

            yield return Read("SentryPayout", new SentryPayoutConfigurable());
            yield return Read("Sentry2PreSentry", new Sentry2PreSentryConfigurable());
            yield return Read("Sentry2Duplicate", new Sentry2DuplicateConfigurable());
            yield return Read("SentryTimestampEnabled", new SentryTimestampEnabledConfigurable());
            yield return Read("StitoGlobal", new StitoGlobalConfigurable());
            for (var i = 0; i < 3; i++)
            {
                var index = i;
                yield return Read($"Sentry2MultiDuplicate {index}", new Sentry2MultiDuplicateConfigurable { id = index });
                yield return Read($"DisableKeyword {index}", new DisableKeywordConfigurable { Value = new DisableKeywordConfiguration { Index = index } }, v => v.Index = index);
                yield return Read($"StitoTemplate {index}", new StitoTemplateConfigurable { Value = new StitoTemplateConfiguration { Index = index } }, v => v.Index = index);
                for (var f = 0; f < 8; f++)
                {
                    var field = f;
                    yield return Read($"StitoField {index}.{field}", new StitoFieldConfigurable { Value = new StitoFieldConfiguration { TemplateIndex = index, FieldIndex = field } },
                        v => (v.TemplateIndex, v.FieldIndex) = (index, field));
                }
            }

            // Last, so that a file that protects the printer does so after its other settings.
            yield return Read("ProtectedMode", new ProtectedModeConfigurable());
        }

        /// <summary>
        /// Reads a setting and gives the command that writes it back. The parsers of indexed
        /// settings do not read the index back, so restoreKey puts it into the value.
        /// </summary>
        private (string, Func<byte[]>) Read<T>(string name, IConfigurable<T> configurable, Action<T> restoreKey = null)
        {
            return (name, () =>
            {
                var reply = Send(configurable.Getter);
                if (reply?.GetPacketType() != PacketTypes.ACK)
                    return null;

                var value = configurable.ReadGetResponse(reply);
                if (value == null)
                    return null;

                restoreKey?.Invoke(value);
                configurable.Value = value;
                return configurable.Setter;
            });
        }
    }
}
