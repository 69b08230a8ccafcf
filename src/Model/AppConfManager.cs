using System;
using System.IO;
using Newtonsoft.Json;
using NJsonSchema;

namespace ConfigEditor.Model
{
    /// <summary>
    /// Loads and saves the application settings as JSON at AppPath.AppConfPath.
    /// </summary>
    public class AppConfManager : IConfFile
    {
        public static AppConfManager Instance { get; } = new AppConfManager();

        private AppConfManager() { }

        /// <summary>Defaults until Load succeeds.</summary>
        public AppConf Conf { get; private set; } = new AppConf();

        public string Filename => AppPath.AppConfPath;

        public string Read(string filename)
        {
            return File.ReadAllText(filename);
        }

        public AppConf Load()
        {
            Conf = JsonConvert.DeserializeObject<AppConf>(Read(Filename));
            return Conf;
        }

        public void Save(AppConf conf)
        {
            Directory.CreateDirectory(AppPath.ConfigDir);
            File.WriteAllText(Filename, JsonConvert.SerializeObject(conf, Formatting.Indented));
        }

        public void Save()
        {
            Save(Conf);
        }

        /// <summary>
        /// False when the file is missing, is not JSON, or does not match AppConf's schema.
        /// </summary>
        public bool Validate()
        {
            if (!File.Exists(Filename)) { return false; }
            try
            {
                return JsonSchema.FromType<AppConf>().Validate(Read(Filename)).Count == 0;
            }
            catch (Exception ex)
            {
                AppLog.Error(ex);
                return false;
            }
        }
    }
}
