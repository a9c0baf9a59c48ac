/*
 * Lets the user list, import and remove port and master plugins held by the PluginManager_t
 * singleton. Both plugin kinds are wrapped in view models and kept in one observable collection
 * bound to the list view, which InitializeAvailablePlugins rebuilds after each import. An import
 * copies the chosen DLL into the configured plugins directory, loads it from there, copies its
 * referenced assemblies beside it and registers it. A removal deletes the file and unregisters the
 * type. Each change takes effect when its button handler runs, not on Apply.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using SolvoTra.IO_Link_Control_Tool.Classes;
using SolvoTra.IO_Link_Control_Tool.ViewModels;

namespace SolvoTra.IO_Link_Control_Tool.Views
{
    public partial class ManagePluginWindow
    {
        /// <summary>
        /// Clears first and rebuilds the list from scratch, so calling it again after an import
        /// does not duplicate entries; port plugins are added before master plugins, which sets
        /// their order in the list.
        /// </summary>
        private void InitializeAvailablePlugins()
        {
            _plugins.Clear();

            foreach (var plugin in PluginManager_t.Instance.Plugins.Select(plugin => new PortPluginViewModel_t(plugin)))
            {
                _plugins.Add(plugin);
            }

            foreach (var plugin in PluginManager_t.Instance.MasterPlugins.Select(plugin => new MasterPluginViewModel_t(plugin)))
            {
                _plugins.Add(plugin);
            }

            // Assigning the same collection again on later calls is harmless; additions and
            // removals on _plugins reach the view through its change notifications.
            ListViewPlugins.ItemsSource = _plugins;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this collection exists when the
        /// constructor calls InitializeAvailablePlugins, even though it is declared below that
        /// method.
        /// </summary>
        internal ObservableCollection<Interfaces.IPluginViewModel> _plugins = new ObservableCollection<Interfaces.IPluginViewModel>();

        public ManagePluginWindow()
        {
            InitializeComponent();

            // Must come after InitializeComponent, because ListViewPlugins is only created there.
            InitializeAvailablePlugins();
        }

        private void ButtonImport_Click(object sender, RoutedEventArgs e)
        {
            var openFile = new System.Windows.Forms.OpenFileDialog { Title = "Import Plugin", Filter = "DLL | *.dll" };

            var dialogResult = openFile.ShowDialog();

            // Declared outside the try block so the delete error message can include it.
            var destinationPath = string.Empty;
            Plugin_t plugin = null;

            // A cancelled dialog or a missing file ends the handler without any message.
            if (dialogResult == System.Windows.Forms.DialogResult.OK && File.Exists(openFile.FileName))
            {
                var fileName = Path.GetFileName(openFile.FileName);
                // Only the file name is kept, so the library always lands directly in the plugins
                // directory; for example, a chosen ...\Foo.dll becomes PluginsDirectory\Foo.dll.
                destinationPath = Path.Combine(ApplicationSettings_t.Instance.PluginsDirectory, fileName);

                try
                {
                    // Existing plugins are matched by file name. Answering No leaves everything as
                    // it was. If the delete fails, the handler returns before the entries are
                    // dropped, and once they are dropped the old plugin is gone even if a later
                    // step fails.
                    if (PluginManager_t.Instance.IsPluginExists(fileName))
                    {
                        if (MessageBox.Show("The plug in is already imported, do you want to override it?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;

                        File.Delete(destinationPath);
                        // The library's port and master plugin entries are dropped.
                        PluginManager_t.Instance.Plugins.RemoveAll(x => x.LibraryName.Equals(fileName));
                        PluginManager_t.Instance.MasterPlugins.RemoveAll(x => x.LibraryName.Equals(fileName));
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Could not delete the library: {destinationPath}.{Environment.NewLine}Error message: {ex}.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return; 
                }

                // CreateDirectory does nothing when the directory already exists, and overwrite is
                // true, so a leftover file of the same name is replaced.
                try { Directory.CreateDirectory(ApplicationSettings_t.Instance.PluginsDirectory); File.Copy(openFile.FileName, destinationPath, true); }
                catch (Exception ex)
                {
                    MessageBox.Show("Could not copy the selected library to the directory: " + ApplicationSettings_t.Instance.PluginsDirectory + "." + Environment.NewLine + $"Error message: {ex}.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                try
                {
                    // Try to load the library.
                    plugin = PluginManager_t.LoadUnknownPlugin(destinationPath);

                    // A null result means no IPortPlugin or IMasterPlugin type was found; the
                    // copied DLL stays in the plugins directory in that case.
                    if (plugin != null)
                    {
                        // copy referenced assemblies for the library
                        var directoryName = Path.GetDirectoryName(openFile.FileName);
                        // Each referenced assembly is looked up relative to the folder the DLL was
                        // imported from and copied to the same relative path under the plugins
                        // directory; any not found there are skipped without a message. An
                        // exception while copying lands in the catch below and reports a load
                        // failure, so the plugin is not registered.
                        foreach (var relativeAssemblyPath in plugin.ReferencedAssemblies)
                        {
                            var assemblyFilePath = Path.Combine(directoryName, relativeAssemblyPath);
                            if (File.Exists(assemblyFilePath))
                            {
                                File.Copy(assemblyFilePath, Path.Combine(ApplicationSettings_t.Instance.PluginsDirectory, relativeAssemblyPath), true);
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("Could not load the selected library. The library should contain a type implementing the IPortPlugin or IMasterPlugin interface.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Could not load the selected library.{Environment.NewLine}Error message: {ex}.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                if (plugin != null)
                {
                    // Registration only happens once the DLL and its references are in place, and
                    // the list is then rebuilt from the manager rather than appended to.
                    PluginManager_t.Instance.ImportPlugin(plugin, false);
                    InitializeAvailablePlugins();
                }
                else MessageBox.Show("Could not load the selected library. It does not implement the IPortPlugin interface.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void ButtonRemove_Click(object sender, RoutedEventArgs e)
        {
            // Without a selected item the handler does nothing.
            var pluginViewModel = ListViewPlugins.SelectedItem as Interfaces.IPluginViewModel;

            if (pluginViewModel != null)
            {
                var result = MessageBox.Show("Are you sure to delete the plug in: " + pluginViewModel.LibraryName + "?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    try
                    {
                        // The file is deleted before the manager is touched, so a failed delete
                        // leaves the plugin both registered and listed.
                        File.Delete(pluginViewModel.LibraryPath);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Could not delete the plug in from the location: {pluginViewModel.LibraryPath}.{Environment.NewLine}The error message: {ex}.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    // Each view model kind passes its own PluginType to RemovePlugin; an item of
                    // neither kind is only dropped from the list.
                    if (pluginViewModel is PortPluginViewModel_t portPlugin)
                    {
                        PluginManager_t.Instance.RemovePlugin(portPlugin.PluginType, false);
                    }
                    else if (pluginViewModel is MasterPluginViewModel_t masterPlugin)
                    {
                        PluginManager_t.Instance.RemovePlugin(masterPlugin.PluginType, false);
                    }

                    // Removing the item from the observable collection updates the list without a
                    // rebuild.
                    _plugins.Remove(pluginViewModel);
                }
            }
        }

        private void ButtonApply_Click(object sender, RoutedEventArgs e)
        {
            // Imports and removals already took effect in their own handlers, so Apply only closes
            // the window.
            Close();
        }
    }
}
