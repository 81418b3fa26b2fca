/*
 * Finds barcode recognizers by loading each file matching Autoscan.Plugin.*.dll in a directory and
 * creating an instance of each non-abstract type that implements IRecognizer. Results go into one
 * static plugin list that every method shares. The lookup methods call InitPlugins first, which
 * loads from a given path or the executing assembly's directory only while that list is empty.
 * RefreshPluginsAt adds further directories to the same list. Assemblies that fail to load stay in
 * the list with an error message for ListRecognizerErrors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AutoScan.BarcodeScanningCommon;

namespace ASBarcodeLib
{
    public static class RecogniserLoader
    {
        private static List<PluginInformation> Plugins { get; set; } = new List<PluginInformation>();


        //Seek for DLL File in Input Directory.
        private static IEnumerable<PluginInformation> LoadRecogniserPlugins(string path)
        {
            if (!Directory.Exists(path))
            {
                return Plugins;
            }

            var dllFileNames = Directory.GetFiles(path, "Autoscan.Plugin.*.dll");
            foreach (var dllFile in dllFileNames)
            {
                // A file whose name without extension is already listed (compared
                // case-insensitively) is skipped, so loading a directory again creates no
                // duplicate instances.
                if (Plugins.Any(r => r.PluginName.Equals(Path.GetFileNameWithoutExtension(dllFile),StringComparison.InvariantCultureIgnoreCase)))
                {
                    continue;
                }

                var pluginInformation = new PluginInformation();
                pluginInformation.PluginName = Path.GetFileNameWithoutExtension(dllFile);

                try
                {
                    //Load an existing assembly from a Dll File.
                    var recogniserAssembly = Assembly.LoadFile(dllFile);
                    var recogniserTypes = recogniserAssembly.GetTypes().Where(t => t.GetInterfaces().Contains(typeof(IRecognizer)) && t.IsAbstract == false).ToList();
                    pluginInformation.PluginVersion = recogniserAssembly.GetName().Version.ToString();
                    //Check the class types in Dll File which accords with Interface "IRecognizer".
                    if (recogniserTypes.Count > 0)
                    {
                        foreach (var type in recogniserTypes)
                        {
                            pluginInformation.Recognizers.Add((IRecognizer)Activator.CreateInstance(type));
                        }
                        // On success a plugin is recorded only if it yields at least one
                        // recognizer; one with none is left out and is examined again on the next
                        // load.
                        Plugins.Add(pluginInformation);
                    }
                }
                catch (ReflectionTypeLoadException rtle)
                {
                    // Loader failures are joined into one comma-separated message, and the plugin
                    // is still recorded with no recognizers, so its error can be listed and the
                    // file is not retried.
                    pluginInformation.PluginErrorMessage = string.Join(",", rtle.LoaderExceptions.Select(e => e.Message).ToArray());
                    Plugins.Add(pluginInformation);
                }
                catch (Exception ex)
                {
                    pluginInformation.PluginErrorMessage = ex.Message;
                    Plugins.Add(pluginInformation);
                }
            }

            return Plugins;
        }

        public static void InitPlugins(string path = "")
        {
            // Once any plugin, even a failed one, is recorded, later calls return here and ignore
            // the path.
            if (Plugins.Count > 0)
            {
                return;
            }

            if (string.IsNullOrEmpty(path))
            {
                path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }

            LoadRecogniserPlugins(path);
        }

        public static IEnumerable<string> ListRecognizers()
        {
            InitPlugins();
            return Plugins.SelectMany(r => r.Recognizers).Select(p => p.GetType().FullName).ToArray();
        }

        public static IEnumerable<string> ListRecognizerErrors()
        {
            InitPlugins();
            // A plugin counts as failed when its error message has at least one character.
            return Plugins.Where(r => r.PluginErrorMessage.Any()).Select(r => r.PluginName + ": " + r.PluginErrorMessage);
        }

        public static void RefreshPluginsAt(string path)
        {
            LoadRecogniserPlugins(path);
        }

        public static IRecognizer GetRecogniser(string pluginName = "", string recognizerName = "")
        {
            InitPlugins();
            // The plugin name match here is exact and case-sensitive, unlike the duplicate check
            // during loading.
            IEnumerable<PluginInformation> plugins = string.IsNullOrEmpty(pluginName) ? Plugins : Plugins.Where(r => r.PluginName == pluginName);

            if (string.IsNullOrEmpty(recognizerName))
            {
                // The first plugin in load order that has any recognizer supplies its first
                // recognizer, or null if none has one.
                var plugin = plugins.FirstOrDefault(r => r.Recognizers.Any());
                if (plugin == null)
                {
                    return null;
                }

                return plugin.Recognizers.FirstOrDefault();
            }
            else
            {
                // A name without a dot gets the prefix, so "Foo" is looked up as
                // "AutoScan.Plugin.Foo".
                if(!recognizerName.Contains("."))
                {
                    recognizerName = "AutoScan.Plugin." + recognizerName;
                }

                // Matches the recognizer's type full name, the name that ListRecognizers lists.
                return plugins.SelectMany(r => r.Recognizers).FirstOrDefault(p => p.GetType().FullName == recognizerName);
            }
        }
    }
}
