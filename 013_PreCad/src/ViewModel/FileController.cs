/*
 * Runs the document file commands: new, open, open as template, import pages, save and save as.
 * Commands that replace the current document first go through CheckAndSaveForNewFile, which may
 * save or discard unsaved changes before the replacing step runs as a callback. Reading and
 * writing each pick a reader or writer by path and call Initialize and PreProcess. They then run
 * the load or save on a worker task while the UI shows a waiting state, and finish with
 * PostProcess given a success flag. MirrorFile is a separate static helper that writes through a
 * temporary file.
 */
using PreCad.Document;
using PreCad.Document.Serialize;
using PreCad.Document.Undo;
using PreCad.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace PreCad.ViewModel
{
    internal class FileController
    {
        /// <summary>
        /// This is the outcome handed to the post step of SerializeControlAsync. CancelPreAction
        /// means the pre step declined, Completed means the save ran without throwing, and Error
        /// means a step threw.
        /// </summary>
        private enum SerializeResult
        {
            CancelPreAction,
            Completed,
            Error
        }
        private DrawController mDrawController;
        /// <summary>
        /// Read through the controller on each access, so it follows whichever view model the
        /// controller holds at the time.
        /// </summary>
        private DocumentViewModel mDocumentViewModel { get { return mDrawController.DocumentViewModel; } }
        /// <summary>
        /// When false, SerializeControlAsync runs the save on the calling thread instead of on a
        /// worker task.
        /// </summary>
        public bool IsAsyncMode = true;

        public FileController(DrawController dc)
        {
            mDrawController = dc;
        }

        #region File New
        public void OnFileNew()
        {
            // The new document is created only if the user did not cancel, and only after the save
            // completes when the user chose to save first.
            CheckAndSaveForNewFile(() =>
            {
                mDocumentViewModel.Document.NewDocument();
                InitView();
            });
        }

        /// <summary>
        /// Shared last step of new, open and import: fits the view to the paper, rebuilds the
        /// preview and repaints.
        /// </summary>
        private void InitView()
        {
            mDrawController.FitToPaper();
            mDrawController.UIManager.InitPreview();
            mDrawController.InvalidateView();
        }

        #endregion

        #region File Open
        public void OnFileOpen(string path)
        {
            CheckAndSaveForNewFile(() =>
            {
                OpenFileAsync(path, null);
            });
        }
        public void OnFileOpen()
        {
            CheckAndSaveForNewFile(() =>
            {
                // The last path seeds the open dialog, and the callback receives the chosen path
                // together with a reader for it.
                mDrawController.UIManager.FileOpen(
                    mDocumentViewModel.Document.GetLastPath(),
                    (path, reader) =>
                    {
                        OpenFileAsync(path, reader);
                    }
                );
            });
        }
        #endregion

        #region New from template
        public void OnFileNewFromTemplate()
        {
            CheckAndSaveForNewFile(() =>
            {
                mDrawController.UIManager.FileOpen(
                    mDocumentViewModel.Document.GetLastPath(),
                    (path, reader) =>
                    {
                        OpenFileAsync(path, reader, true);
                    });
            });
        }
        /// <summary>
        /// Adds pages to the current document, so there is no unsaved-changes check, and the dialog
        /// starts with an empty path.
        /// </summary>
        public void ImportNewPage()
        {
            mDrawController.UIManager.FileOpen(
            "",
            (path, reader) =>
            {
                ImportPageAsync(path, reader);
            });
        }
        #endregion

        #region File Save
        public bool OnFileSave(Action postAction)
        {
            var path = mDocumentViewModel.Document.PathName;
            // Falls back to Save As for a new document, a missing path, or a path the writer
            // manager does not treat as a native file. Save therefore writes in place only to an
            // existing native path.
            if (mDocumentViewModel.Document.IsNew 
                || path == null
                || !DocumentWriterManager.GetInstance().IsNatieFile(path))
            {
                return OnFileSaveAs(postAction);
            }
            SaveFile(path, null, postAction);
            return true;
        }
        public bool OnFileSaveAs(Action postAction)
        {
            string path = mDocumentViewModel.Document.GetLastPath();
            // A new document suggests "untitled" in the directory of the last path, so dir/a.pcd
            // becomes dir/untitled. With no directory the suggestion is just "untitled".
            if (mDocumentViewModel.Document.IsNew)
            {
                path = Path.Combine(Path.GetDirectoryName(path) ?? "", "untitled");
            }
            return mDrawController.UIManager.FileSaveAs(path, (string path, IDocumentWriter writer) =>
            {
                SaveFile(path, writer, postAction);
            });
        }
        #endregion

        #region Mirror
        /// <summary>
        /// Replaces filePath with whatever action writes to filePath + ".tmp"; for example, a.pcd
        /// is first written as a.pcd.tmp. If action leaves no temporary file, the target stays as
        /// it was. Otherwise the old file is deleted, or moved to a.pcd.bak when isMakeBackup is
        /// set (replacing any earlier backup), and the temporary file is renamed into place.
        /// </summary>
        public static void MirrorFile(
            string filePath,
            bool isMakeBackup,
            Action<string> action)
        {
            // 一時ファイルに保存する
            var tmpFilePath = filePath + ".tmp";
            // A stale temporary file is removed first, so its presence after action shows that
            // action wrote it.
            if(File.Exists(tmpFilePath))
            {
                File.Delete(tmpFilePath);
            }
            action.Invoke(tmpFilePath);
            if (!File.Exists(tmpFilePath))
            {
                return;
            }
            if(File.Exists(filePath))
            {
                if(isMakeBackup)
                {
                    var backUpPath = filePath + ".bak";
                    if (File.Exists(backUpPath))
                    {
                        File.Delete(backUpPath);
                    }
                    File.Move(filePath, backUpPath);
                }
                else
                {
                    File.Delete(filePath);
                }
            }
            File.Move(tmpFilePath, filePath);
        }
        #endregion

        #region Read
        /// <summary>
        /// Loads path into the current document, using the reader from the dialog or else one
        /// chosen by path. When no reader is found it returns before any change or waiting state.
        /// </summary>
        private async Task OpenFileAsync(string path, IDocumentReader reader, bool asTemplate = false)
        {
            if (reader == null)
            {
                var manager = DocumentReaderManager.GetInstance();
                reader = manager.GetReader(path);
            }
            if (reader == null)
            {
                return;
            }
            var isCompleted = false;
            try
            {
                reader.Initialize(mDrawController);
                // A declined PreProcess returns early, but the finally block still runs, so
                // PostProcess is called with isCompleted false.
                if (!reader.PreProcess(path))
                {
                    return;
                }

                mDrawController.UIManager.EnterWaitingState();
                await Task.Run(() =>
                {
                    mDocumentViewModel.Document.Load(reader, path, asTemplate);
                });
                if (!asTemplate)
                {
                    AddRecentOpenedFile(path);
                }
                isCompleted = true;
            }
            catch (WarningException ex)
            {
                mDrawController.UIManager.ExitWaitingState();
                mDrawController.UIManager.ShowWarningMessage(ex.Message);
            }
            catch (Exception ex)
            {
                mDrawController.UIManager.ExitWaitingState();
                mDrawController.UIManager.ShowErrorMessage(ex);
            }
            finally
            {
                mDrawController.UIManager.ExitWaitingState();
                // On success, failure or a declined PreProcess alike, the document is repaired. It
                // gets a new document if no pages remain, and a missing current page, sheet or
                // layer falls back to the last page and the first sheet and layer.
                if (mDocumentViewModel.Pages.Count == 0)
                {
                    // データが一つもない場合
                    mDocumentViewModel.Document.NewDocument();
                }
                if (mDocumentViewModel.CurrentPage == null)
                {
                    mDocumentViewModel.CurrentPage = mDocumentViewModel.Pages.Last();
                }
                if (mDocumentViewModel.Sheets == null)
                {
                    // A null Sheets or Layers list throws from inside finally, which skips
                    // PostProcess and InitView.
                    throw new Exception("OpenFileAsync Sheets is null.");
                }
                if (mDocumentViewModel.CurrentSheet == null
                    || !mDocumentViewModel.Sheets.Contains(mDocumentViewModel.CurrentSheet))
                {
                    mDocumentViewModel.CurrentSheet = mDocumentViewModel.Sheets[0];
                }
                if (mDocumentViewModel.Layers == null)
                {
                    throw new Exception("OpenFileAsync layers is null.");
                }
                if (mDocumentViewModel.CurrentLayer == null
                    || !mDocumentViewModel.Layers.Contains(mDocumentViewModel.CurrentLayer))
                {
                    mDocumentViewModel.CurrentLayer = mDocumentViewModel.Layers[0];
                }
                reader.PostProcess(path, isCompleted);
                InitView();
            }
        }
        #endregion
        #region Import
        /// <summary>
        /// Reads path into the current document as added pages. UndoPageBuffer holds a fresh list
        /// during the read, and the pages found in it afterwards become undo steps.
        /// </summary>
        private async Task ImportPageAsync(string path, IDocumentReader reader)
        {
            if (reader == null)
            {
                var manager = DocumentReaderManager.GetInstance();
                reader = manager.GetReader(path);
            }
            if (reader == null)
            {
                return;
            }
            var isCompleted = false;
            mDocumentViewModel.Document.UndoPageBuffer = new List<CadPage>();
            try
            {
                reader.Initialize(mDrawController);
                if (!reader.PreProcess(path))
                {
                    return;
                }

                mDrawController.UIManager.EnterWaitingState();
                await Task.Run(() =>
                {
                    // The reader's Read is called directly here instead of Document.Load.
                    reader.Read(path);
                });
                AddRecentOpenedFile(path);
                isCompleted = true;
                return;
            }
            catch (WarningException ex)
            {
                mDrawController.UIManager.ExitWaitingState();
                mDrawController.UIManager.ShowWarningMessage(ex.Message);
            }
            catch (Exception ex)
            {
                mDrawController.UIManager.ExitWaitingState();
                mDrawController.UIManager.ShowErrorMessage(ex);
            }
            finally
            {
                if (mDocumentViewModel.CurrentPage == null)
                {
                    mDocumentViewModel.CurrentPage = mDocumentViewModel.Pages.Last();
                }

                mDrawController.UIManager.ExitWaitingState();
                if (mDocumentViewModel.Sheets == null)
                {
                    throw new Exception("ImportPageAsync Sheets is null.");
                }
                if (mDocumentViewModel.CurrentSheet == null
                    || !mDocumentViewModel.Sheets.Contains(mDocumentViewModel.CurrentSheet))
                {
                    mDocumentViewModel.CurrentSheet = mDocumentViewModel.Sheets[0];
                }
                if (mDocumentViewModel.Layers == null)
                {
                    throw new Exception("ImportPageAsync Layers is null.");
                }
                if (mDocumentViewModel.CurrentLayer == null
                    || !mDocumentViewModel.Layers.Contains(mDocumentViewModel.CurrentLayer))
                {
                    mDocumentViewModel.CurrentLayer = mDocumentViewModel.Layers[0];
                }
                reader.PostProcess(path, isCompleted);
                // Each buffered page becomes one UndoAddPageNode, registered between UndoEdit and
                // UndoUpdate; an empty buffer still makes that pair of calls.
                mDocumentViewModel.UndoEdit();
                foreach(var page in mDocumentViewModel.Document.UndoPageBuffer)
                {
                    mDocumentViewModel.UndoManager.AddUndoNode(new UndoAddPageNode(page));
                }
                mDocumentViewModel.UndoUpdate();
                mDocumentViewModel.Document.UndoPageBuffer = null;
                InitView();
            }
        }
        #endregion

        #region Serialize

        /// <summary>
        /// Uses the given writer, or one chosen by path when writer is null. With no writer nothing
        /// happens and postAction never runs.
        /// </summary>
        private void SaveFile(string path, IDocumentWriter writer, Action postAction)
        {
            var writerManager = DocumentWriterManager.GetInstance();
            if (writer == null)
            {
                writer = writerManager.GetWriter(path);
            }
            if (writer == null)
            {
                return;
            }
            SerializeControlAsync(
                () =>
                {
                    writer.Initialize(mDrawController);
                    return writer.PreProcess(path);
                },
                () =>
                {
                    // The path joins the recent list only when Save returned without throwing.
                    mDocumentViewModel.Document.Save(writer, path);
                    AddRecentOpenedFile(path);
                },
                (SerializeResult result) =>
                {
                    // PostProcess learns whether the save completed. The toast and the caller's
                    // postAction, such as a pending new or open from CheckAndSaveForNewFile,
                    // happen only on a completed save.
                    writer.PostProcess(path, result == SerializeResult.Completed);
                    if (result == SerializeResult.Completed)
                    {
                        mDrawController.UIManager.ShowToast(Resources.Toast_SaveCompleted + "[" + path + "]");
                        postAction();
                    }
                });
        }

        /// <summary>
        /// Runs preAction, then doAction if preAction returned true, then postAction with the
        /// result, with a waiting state around the work. The result stays CancelPreAction if
        /// preAction returns false, becomes Completed after doAction, and becomes Error if a step
        /// throws. An error is shown before postAction runs, and callers do not await this task.
        /// </summary>
        private async Task SerializeControlAsync(Func<bool> preAction, Action doAction, Action<SerializeResult> postAction)
        {
            var result = SerializeResult.CancelPreAction;
            try
            {
                var isNext = preAction();
                mDrawController.UIManager.EnterWaitingState();
                if (isNext)
                {
                    if(IsAsyncMode)
                    {
                        await Task.Run(() => doAction());
                    }
                    else
                    {
                        doAction();
                    }
                    result = SerializeResult.Completed;
                }
            }
            catch (Exception ex)
            {
                mDrawController.UIManager.ExitWaitingState();
                result = SerializeResult.Error;
                mDrawController.UIManager.ShowErrorMessage(ex);
            }
            finally
            {
                postAction(result);
                if (result != SerializeResult.Error)
                {
                    mDrawController.UIManager.ExitWaitingState();
                }
            }
            return;
        }

        /// <summary>
        /// Guards actions that replace the document. A clean document runs postAction at once.
        /// Otherwise Yes saves first and hands postAction to the save, so it runs only after a
        /// completed save. No runs postAction and drops the changes, and Cancel returns false with
        /// nothing run.
        /// </summary>
        private bool CheckAndSaveForNewFile(Action postAction)
        {
            // ドキュメントの変更があれば、警告メッセージとって新規作成
            if (mDocumentViewModel.Document.IsDocumentDirty == false)
            {
                postAction();
                return true;
            }

            switch (UI.UIManager.ShowMessageBox(Resources.FileDirty_NewFile_Confirmation,
                           Resources.MessageBox_Caption_Confirmation,
                           MessageBoxButton.YesNoCancel))
            {
                case MessageBoxResult.Yes:
                    OnFileSave(postAction);
                    return true;
                case MessageBoxResult.No:
                    postAction();
                    return true;
                default:    // Cancel
                    return false;
            }
        }
        #endregion
        /// <summary>
        /// Only paths the reader manager accepts are added, so a file saved in a format it does not
        /// accept stays out of the recent list.
        /// </summary>
        private void AddRecentOpenedFile(string path)
        {
            var manager = DocumentReaderManager.GetInstance();
            if (manager.IsAcceptable(path))
            {
                mDrawController.UIManager.AddRecentOpenedFile(path);
            }
        }
    }
}
