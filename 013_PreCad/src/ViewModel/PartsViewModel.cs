/*
 * Backs the parts library. Known part groups are parts files whose paths are kept as tagged text
 * in Settings.Default.PartsGroupPaths. The selected group's parts are loaded into PartsList, and
 * adding, deleting, importing or editing a part writes the whole list back to the group file
 * through PartsHelper. The selected group's path is kept in the settings, so it is selected again
 * when PartsGroups is first read. Commands arrive by name through OnCommand, which can also only
 * report whether a command is available.
 */
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Parts;
using PreCad.Properties;
using PreCad.Tool;
using PreCad.UI;
using PreCad.UI.Dialog;
using PreCad.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;

namespace PreCad.ViewModel
{
    class PartsViewModel : ViewModelBase
    {
        private readonly DrawController dc;
        public ObservableCollection<CadParts> PartsList { get; } = new ObservableCollection<CadParts>();

        private PartsGroup mCurrentPartsGroup = null;
        /// <summary>
        /// Stays null until the PartsGroups getter first builds it from the settings.
        /// </summary>
        private ObservableCollection<PartsGroup> mPartsGroups = null;

        public PartsViewModel(DrawController dc)
        {
            this.dc = dc;
            PartsList.CollectionChanged += PartsList_CollectionChanged;
        }

        /// <summary>
        /// Attaches Item_PropertyChanged to each added part and detaches it from each removed part,
        /// so editing a listed part saves the group.
        /// </summary>
        private void PartsList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (CadParts item in e.NewItems)
                        {
                            item.PropertyChanged += Item_PropertyChanged;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        foreach (CadParts item in e.OldItems)
                        {
                            item.PropertyChanged -= Item_PropertyChanged;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Any property change on a part rewrites the whole group file; nothing is saved while no
        /// group is selected.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(CurrentPartsGroup != null)
            {
                PartsHelper.SavePartsList(CurrentPartsGroup, PartsList);
            }
        }

        public void OnPartsNameChanged()
        {
            if (CurrentPartsGroup != null)
            {
                PartsHelper.SavePartsList(CurrentPartsGroup, PartsList);
            }
        }

        /// <summary>
        /// Selecting a group replaces PartsList with the contents of its file, and setting the
        /// current value again does nothing. If reading throws, the error is logged and the
        /// selection becomes null instead of the failed group. The resulting path is written to the
        /// settings (an empty string for no group) and the change is announced.
        /// </summary>
        public PartsGroup CurrentPartsGroup
        {
            get { return mCurrentPartsGroup; }
            set
            {
                if(mCurrentPartsGroup == value)
                {
                    return;
                }
                PartsList.Clear();
                if (value != null)
                {
                    try
                    {
                        PartsHelper.ReadPartsFile(value, PartsList);
                        mCurrentPartsGroup = value;
                    }
                    catch (Exception e)
                    {
                        DebugLog.Log(this, $"CurrentPartsGroup:{e}");
                        mCurrentPartsGroup = null;
                    }
                }
                else
                {
                    mCurrentPartsGroup = null;
                }
                Settings.Default.SelectedPartsGroupPaths = (mCurrentPartsGroup == null) ? "" : mCurrentPartsGroup.FilePath;
                OnPropertyChanged("CurrentPartsGroup");
            }
        }
        /// <summary>
        /// Built on first access. Each path tag in the settings becomes a group if its file still
        /// exists, and missing files are dropped. A parse error is logged and the groups read
        /// before it are kept. The group matching the saved selection, if any, then becomes
        /// current, which loads its parts.
        /// </summary>
        public IList<PartsGroup> PartsGroups
        {
            get
            {
                if (mPartsGroups == null)
                {
                    mPartsGroups = new ObservableCollection<PartsGroup>();
                    var groups = Settings.Default.PartsGroupPaths;
                    try
                    {
                        using (var sr = new System.IO.StringReader(groups))
                        {
                            var serializer = new ParSerializeReader(sr, null);
                            // string path
                            var dic = new Dictionary<string, Action<ParSerializeReader>>()
                            {
                                {"path", x =>
                                    {
                                        var path = x.ReadString();
                                        if(File.Exists(path))
                                        {
                                            mPartsGroups.Add(new PartsGroup(path));
                                        }
                                    }
                                },
                            };
                            serializer.ReadTags(dic, null);
                        }
                    }
                    catch (Exception e)
                    {
                        DebugLog.Log(this, "PartsGroups::" + e.ToString());
                    }

                    var currentPartsGroup = mPartsGroups.FirstOrDefault(x => x.FilePath == Settings.Default.SelectedPartsGroupPaths);
                    if (currentPartsGroup != null)
                    {
                        CurrentPartsGroup = currentPartsGroup;
                    }
                }
                return mPartsGroups;
            }
        }
        /// <summary>
        /// Stored directly in the settings and passed to the select tool when pasting.
        /// </summary>
        public bool IsEnableScale
        {
            get
            {
                return Settings.Default.PartsEnableScale;
            }
            set
            {
                Settings.Default.PartsEnableScale = value;
                OnPropertyChanged(nameof(IsEnableScale));
            }

        }
        private CadParts mParts = null;
        public CadParts Parts
        {
            get
            {
                return mParts;
            }
            set
            {
                if (mParts == value)
                {
                    return;
                }
                mParts = value;
                OnPropertyChanged(nameof(Parts));
            }
        }
        /// <summary>
        /// With checkOnly set it only reports whether cmd is available, so one method serves both
        /// the check and the execution. It returns false for an unknown command or a failed
        /// precondition: a selected part for paste and delete, a selected group for deleting a
        /// group, and a select tool with a selection for adding a part. Delete asks for
        /// confirmation, and a No answer still returns true.
        /// </summary>
        public bool OnCommand(string cmd, bool checkOnly)
        {
            switch (cmd)
            {
                case "PartsPaste":
                    if (Parts == null)
                    {
                        return false;
                    }
                    if(!checkOnly)
                    {
                        PasteParts();
                    }
                    break;
                case "PartsAddGroup":
                    if(!checkOnly)
                    {
                        AddNewPartsGroup();
                    }
                    break;
                case "PartsDeleteGroup":
                    if (CurrentPartsGroup == null)
                    {
                        return false;
                    }
                    if(!checkOnly)
                    {
                        DeletePartsGroup();
                    }
                    break;
                case "PartsAddNew":
                    {
                        var tool = dc.CurrentTool as SelectTool;
                        if (tool == null)
                        {
                            return false;
                        }
                        if (!tool.IsSelected)
                        {
                            return false;
                        }
                        if(!checkOnly)
                        {
                            AddNewParts(tool);
                        }
                    }
                    break;
                case "PartsDelete":
                    if (Parts == null)
                    {
                        return false;
                    }
                    if(!checkOnly)
                    {
                        var res = UIManager.ShowMessageBox(Resources.PartsDeleteMessage, Resources.Confirmation, MessageBoxButton.YesNo);
                        if (res == MessageBoxResult.Yes)
                        {
                            DeleteParts();
                        }
                    }
                    break;
                case "PartsImport":
                    if(!checkOnly)
                    {
                        ImportFile();
                    }
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Reads parts from one or more chosen files into a preview dialog and appends them to the
        /// current group if the dialog is accepted. It does nothing without import readers, and a
        /// file with no matching reader is skipped.
        /// </summary>
        private void ImportFile()
        {
            PartsImportReaderManager manager = PartsImportReaderManager.GetInstance();
            if (!manager.Readers.Any())
            {
                return;
            }
            var openFileDialog = new OpenFileDialog()
            {
                Filter = manager.GetFilterString(),
                Multiselect = true,
                Title = "Select parts file to import"
            };
            if (openFileDialog.ShowDialog() == DialogResult.OK && openFileDialog.FileNames.Length > 0)
            {
                var dialog = new PartsImportPreviewDialog();
                foreach(var path in openFileDialog.FileNames)
                {
                    var reader = manager.GetReader(path);
                    if(reader != null)
                    {
                        reader.Initialize(dc);
                        foreach (var parts in reader.Read(path))
                        {
                            dialog.Items.Add(parts);
                        }
                    }
                }
                if (dc.UIManager.ShowDialog(dialog, null))
                {
                    // With no group, a new one is requested first. If that dialog is cancelled the
                    // parts still go into PartsList, but the save below is skipped.
                    if(CurrentPartsGroup == null)
                    {
                        AddNewPartsGroup();
                    }
                    foreach (var parts in dialog.Items)
                    {
                        PartsList.Add(parts);
                    }
                    if(CurrentPartsGroup != null)
                    {
                        PartsHelper.SavePartsList(CurrentPartsGroup, PartsList);
                    }
                }
            }
        }

        /// <summary>
        /// Makes the select tool current and pastes the selected part through it with the scale
        /// setting.
        /// </summary>
        private void PasteParts()
        {
            var tool = ToolManager.GetInstance().GetSelectTool();
            if (Parts != null)
            {
                dc.CurrentTool = tool;
                tool.PasteParts(Parts, IsEnableScale);
            }
        }
        /// <summary>
        /// Turns the shapes selected in the select tool into a new part, throwing when there is no
        /// current sheet and requesting a group if none is selected. Nothing is added when there
        /// are no shapes or still no group. Otherwise the part gets the next free name, the sheet's
        /// scale, its shapes' extent as bounds and the bounds' centre as origin, and the group is
        /// saved.
        /// </summary>
        private void AddNewParts(SelectTool tool)
        {
            if(dc.DocumentViewModel.CurrentSheet == null)
            {
                throw new Exception("AddNewParts : CurrentSheet is null.");
            }

            if(CurrentPartsGroup == null)
            {
                // グループがなかったら作る
                AddNewPartsGroup();
            }

            var parts = new CadParts();
            foreach (var item in tool.SelectedShapes)
            {
                parts.Shapes.Add(item.Shape);
            }
            if (parts.Shapes.Count > 0 && CurrentPartsGroup != null)
            {
                parts.Name = GetNewPartsName(PartsList);
                parts.Scale = dc.DocumentViewModel.CurrentSheet.GetScale();
                parts.Bounds = parts.Shapes.GetExtent(dc.DrawContext);
                parts.Origin = parts.Bounds.Center();
                PartsList.Add(parts);
                PartsHelper.SavePartsList(CurrentPartsGroup, PartsList);
            }
        }

        /// <summary>
        /// Removes the selected part and selects a neighbour: the part that moves into its index,
        /// or the previous one when the last was removed. With three parts, deleting index 2
        /// selects index 1, and deleting index 0 selects the former second part. Deleting the only
        /// part clears the selection.
        /// </summary>
        private void DeleteParts()
        {
            if(Parts == null || CurrentPartsGroup == null)
            {
                return;
            }
            var index = PartsList.IndexOf(Parts);
            if(index == PartsList.Count - 1)
            {
                index--;
            }
            PartsList.Remove(Parts);
            if (PartsList.Count == 0 || index < 0)
            {
                Parts = null;
            }
            else
            {
                Parts = PartsList[index];
            }
            PartsHelper.SavePartsList(CurrentPartsGroup, PartsList);
        }

        /// <summary>
        /// Returns the first unused name in Parts1, Parts2, and so on; with Parts1 and Parts3
        /// present it returns Parts2. Names compare exactly, case included.
        /// </summary>
        private string GetNewPartsName(IEnumerable<CadParts> partsList)
        {
            var index = 1;
            while (true)
            {
                var text = $"Parts{index}";
                var item = partsList.FirstOrDefault(x => x.Name == text);
                if (item == null)
                {
                    return text;
                }
                index++;
            }
        }
        /// <summary>
        /// Same search for group{n}, compared with each group's file name without extension, so
        /// group1.pcp in any folder takes group1.
        /// </summary>
        private string GetNewPartsGroupName()
        {
            var index = 1;
            while (true)
            {
                var text = $"group{index}";
                var item = PartsGroups.FirstOrDefault(x =>
                {
                    return Path.GetFileNameWithoutExtension(x.FilePath) == text;
                });
                if (item == null)
                {
                    return text;
                }
                index++;
            }
        }
        /// <summary>
        /// Removes the selected group from the list and the settings, using the same neighbour
        /// selection as DeleteParts. The group's file is not deleted here.
        /// </summary>
        public void DeletePartsGroup()
        {
            if(CurrentPartsGroup == null)
            {
                return;
            }
            var index = PartsGroups.IndexOf(CurrentPartsGroup);
            if (index == PartsGroups.Count - 1)
            {
                index--;
            }
            PartsGroups.Remove(CurrentPartsGroup);
            if (PartsGroups.Count == 0 || index < 0)
            {
                CurrentPartsGroup = null;
            }
            else
            {
                CurrentPartsGroup = PartsGroups[index];
            }
            SavePartsGroups();
        }

        /// <summary>
        /// The dialog does not require the file to exist, so the user can pick an existing parts
        /// file or type a new name; the suggestion is the next free groupN.pcp. A path already
        /// listed just becomes the selection. A new path is created, stored in the settings and
        /// selected, and if that throws, the error is shown and the selection is cleared.
        /// </summary>
        public void AddNewPartsGroup()
        {
            var dialog = new OpenFileDialog()
            {
                CheckFileExists = false,
                FileName = GetNewPartsGroupName() + ".pcp",
                Filter = "PreCad parts(*.pcp) | *.pcp"
            };
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                var pg = PartsGroups.FirstOrDefault(x => x.FilePath == dialog.FileName); 
                if(pg == null)
                {
                    try
                    {
                        pg = CreatePartsGroup(dialog.FileName);
                        PartsGroups.Add(pg);
                        SavePartsGroups();
                    }
                    catch (Exception e)
                    {
                        UIManager.ShowErrorMessage("Can not read parts file:" + e.ToString());
                        pg = null;
                    }
                }
                CurrentPartsGroup = pg;
            }
        }

        /// <summary>
        /// A missing file is created with an empty parts list; an existing file is left as it is.
        /// </summary>
        public PartsGroup CreatePartsGroup(string path)
        {
            var pg = new PartsGroup(path);
            if(!File.Exists(path))
            {
                PartsHelper.SavePartsList(pg, null);
            }
            return pg;
        }

        /// <summary>
        /// Writes each group's path under a path tag, in list order, into
        /// Settings.Default.PartsGroupPaths, the text the PartsGroups getter reads back.
        /// </summary>
        private void SavePartsGroups()
        {
            var text = new StringBuilder();
            using (var sw = new StringWriter(text))
            {
                var serializer = new ParSerializeWriter(sw, true, null);
                foreach (var pg in PartsGroups)
                {
                    serializer.WriteString("path", pg.FilePath);
                }
                sw.Close();
                Settings.Default.PartsGroupPaths = text.ToString();
            }
        }
    }
}
