/*
 * Contract for a store that loads and saves an AppConf and reads a named file.
 */
namespace ConfigEditor.Model
{
    interface IConfFile
    {
        string Filename { get; }
        AppConf Load();
        void Save(AppConf conf);
        string Read(string filename);
    }
}
