/*
 * Keeps the one in-memory list of PanelContent objects and stores them in isolated storage: panel
 * definitions go in the Panels folder and each panel's tab position, selection and lock state go
 * in the States folder. The constructor loads everything once. On first run it fills Panels from a
 * packaged zip, reads each .bin and .xml file, reads each panel's state file, and sorts the list
 * by TabPosition. Controllers ask GetContentForPanel for the panels that belong to their id. The
 * Serialize methods write definitions or positions back, and the delete helpers remove stale
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Sitana.Framework;
using Sitana.Framework.BackEnd;
using Sitana.Framework.Cs;
using Sitana.Framework.Diagnostics;
using Sitana.Framework.IO;
using Sitana.Framework.Serialization;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Xml;
using Welralin.CommonUi.Controllers.Content;

namespace Welralin.CommonUi
{
    public class PanelsContentManager : Singleton<PanelsContentManager>, IPanelSerializer
    {
        /// <summary>
        /// Holds the list in TabPosition order right after loading; Register appends to the end
        /// after that, and GetContentForPanel returns items in this list's order.
        /// </summary>
        private List<PanelContent> _content = new List<PanelContent>();
        /// <summary>
        /// Makes Unserialize run its load only once per instance; later calls return false and
        /// leave _content untouched.
        /// </summary>
        private bool _loaded = false;
        public TableContent TableContent { get; private set; }

        private readonly string PanelFolder = "Panels";
        private readonly string StateFolder = "States";

        public PanelsContentManager()
        {
            // Must run before the TableContent search below, because it is what fills _content.
            Unserialize();

            // Takes the first TableContent in sorted order; if none was loaded, a fresh one is
            // created, so TableContent is never null after construction.
            foreach (PanelContent c in _content)
                if (c is TableContent)
                {
                    TableContent = c as TableContent;
                    break;
                }

            if (TableContent == null)
                TableContent = new TableContent();

            Services.Register(this, true);
        }

        public void Register(PanelContent content)
        {
            // A content that is already registered is ignored, so registering it again does not
            // write it a second time.
            if (!_content.Contains(content))
            {
                _content.Add(content);

                // Non-serializable content is kept in memory only and gets no file.
                if (content.Serializable)
                {
                    using (IsolatedStorageManager storageManager = new IsolatedStorageManager())
                    {
                        if (!storageManager.DirectoryExists(PanelFolder))
                            storageManager.CreateDirectory(PanelFolder);

                        content.Serialize(storageManager, PanelFolder);
                    }
                }
            }
        }

        public void Unregister(PanelContent content)
        {
            // Removal from the list happens even for non-serializable content; only serializable
            // content has its files deleted, matched by Guid prefix.
            _content.Remove(content);

            if (content.Serializable)
            {
                using (IsolatedStorageManager storageManager = new IsolatedStorageManager())
                {
                    DeleteOldFile(storageManager, content);
                }
            }
        }

        public List<PanelContent> GetContentForPanel(string id)
        {
            // Builds a new list on each call and compares ids with ordinal string equality; an
            // unknown id yields an empty list.
            List<PanelContent> result = new List<PanelContent>();

            foreach (PanelContent content in _content)
                if (content.PanelId == id)
                    result.Add(content);

            return result;
        }

        public void Init()
        {
            // Blocks the caller until a 50 ms delay on the thread pool has finished; it does no
            // other work.
            Task.Run(async () => await Task.Delay(50)).Wait();
        }

        public void RemoveOldPanelsData()
        {
            using (IsolatedStorageManager storageManager = new IsolatedStorageManager())
            {
                DeleteOldFiles(storageManager);
            }
        }

        public void SerializePanelsPosition()
        {
            // Each content's TabPosition is refreshed before writing, so the stored positions
            // match the current tab order.
            UpdatePanelsPositions();

            using (IsolatedStorageManager storageManager = new IsolatedStorageManager())
            {
                // The private overload skips non-serializable content, so every entry can be
                // passed in and one storage manager serves them all.
                foreach (PanelContent content in _content)
                    SerializePanelPosition(storageManager, content);
            }
        }

        public void SerializePanelPosition(PanelContent content)
        {
            // Refreshes and writes the position of this one content only; other panels' stored
            // positions stay as they are.
            if (content.Serializable)
            {
                content.UpdateTabPosition();

                using (IsolatedStorageManager storageManager = new IsolatedStorageManager())
                {
                    SerializePanelPosition(storageManager, content);
                }
            }
        }

        private void SerializePanelPosition(IsolatedStorageManager storageManager, PanelContent content)
        {
            if (content.Serializable)
            {
                // The States folder is created on demand, in case loading could not create it.
                if (!storageManager.DirectoryExists(StateFolder))
                    storageManager.CreateDirectory(StateFolder);

                content.SerializePosition(storageManager, StateFolder);
            }
        }

        public void SerializeSelectedPanel()
        {
            // Writes the full definition into Panels for each selected content; positions are not
            // touched here.
            using (IsolatedStorageManager storageManager = new IsolatedStorageManager())
            {
                foreach (PanelContent content in _content)
                    if (content.Selected)
                        SerializePanel(storageManager, content);
            }
        }

        public void SerializePanel(PanelContent content)
        {
            // Null content and the placeholder EmptyContent are never written.
            if ((content != null) && !(content is EmptyContent))
                using (IsolatedStorageManager storageManager = new IsolatedStorageManager())
                {
                    SerializePanel(storageManager, content);
                }
        }

        private void SerializePanel(IsolatedStorageManager storageManager, PanelContent content)
        {
            if (content.Serializable)
            {
                if (!storageManager.DirectoryExists(PanelFolder))
                    storageManager.CreateDirectory(PanelFolder);

                content.Serialize(storageManager, PanelFolder);
            }
        }

        /// <summary>
        /// Returns true only when a load actually ran. It returns false when already loaded, or
        /// when creating the Panels folder throws TypeInitializationException; in that case
        /// _content stays empty and _loaded stays false.
        /// </summary>
        private bool Unserialize()
        {
            if (_loaded)
                return false;

            _content.Clear();

            using (IsolatedStorageManager storageManager = new IsolatedStorageManager())
            {
                // Second value of each pair is the binary flag. Binary .bin files are read before
                // text .xml files, and the final sort then orders them all by TabPosition.
                List<Pair<string, bool>> paths = new List<Pair<string, bool>>
                {
                    new Pair<string, bool>(Path.Combine(PanelFolder, "*.bin"), true),
                    new Pair<string, bool>(Path.Combine(PanelFolder, "*.xml"), false)
                };

                // A missing Panels folder is treated as first run: the folder is created and
                // seeded with the default panel files from the packaged zip.
                if (!storageManager.DirectoryExists(PanelFolder))
                {
					try
					{
						storageManager.CreateDirectory(PanelFolder);
                        CopyDefaultPanels(storageManager, paths);
                    }
					catch (TypeInitializationException)
					{
						return false;
					}
                }

                // When States did not exist, positions are not read, so every panel file is kept
                // with its own TabPosition. When it does exist, a panel whose state file cannot be
                // read is dropped and its file deleted.
                bool deserializePanelPosition = true;
                if (!storageManager.DirectoryExists(StateFolder))
                {
                    deserializePanelPosition = false;
                    try
                    { 
                        // A failure here is swallowed; loading goes on without the folder.
                        storageManager.CreateDirectory(StateFolder);
                    }
                    catch(Exception) 
                    {
                    }
                }

                foreach (Pair<string, bool> p in paths)
                {
                    // A null result from GetFileNames is skipped.
                    string[] files = storageManager.GetFileNames(p.First);
                    if (files != null)
                        foreach (string f in files)
                            DeserializePanel(storageManager, f, p.Second, deserializePanelPosition);
                }
            }

            // List.Sort is not stable, so panels with equal TabPosition can end up in any order.
            _content.Sort((PanelContent c1, PanelContent c2) => c1.TabPosition.CompareTo(c2.TabPosition));
            _loaded = true;

            return true;
        }

        private void CopyDefaultPanels(StorageManager destStorage, List<Pair<string, bool>> paths)
        {
            // The whole archive is buffered in memory for the zip reader; 64000 is only the
            // starting capacity and the stream grows as needed.
            Stream ms = new MemoryStream(64000);
            using (Stream fs = Sitana.Framework.Content.ContentLoader.Current.Open(@"[BRAND]/[VERSION]/Panels.zip"))
            {
                fs.CopyTo(ms);
                // Rewinds so the zip reader starts at the first byte and not at the end left by
                // CopyTo.
                ms.Seek(0, SeekOrigin.Begin);
            }

            ZipReadStorageManager sourceStorageManager = new ZipReadStorageManager(ms);
            foreach (Pair<string, bool> p in paths)
            {
                string[] files = sourceStorageManager.GetFileNames(p.First);
                if (files != null)
                    foreach (string f in files)
                    {
                        // Names come back without their folder, so the same Panels-relative path
                        // is used for both the zip entry and the isolated-storage destination.
                        string path = Path.Combine(PanelFolder, f);

                        using (Stream sourceStream = sourceStorageManager.OpenFile(path, OpenFileMode.Read))
                        {
                            using (Stream destStream = destStorage.OpenFile(path, OpenFileMode.Create))
                            {
                                sourceStream.CopyTo(destStream);
                            }
                        }
                    }
            }
        }

        private void DeserializePanel(StorageManager sourceStoryManager, string file, bool binary, bool deserializePanelPosition)
        {
            // Names from GetFileNames carry no folder, so the Panels folder is prefixed before
            // opening and before any delete.
            file = Path.Combine(PanelFolder, file);
            ConsoleEx.WriteLine("deserialize file: {0}", file);

            bool delete = false;
            try
            {
                // The file is copied fully into memory, so the storage stream is closed before
                // parsing and before the file may be deleted below.
                MemoryStream ms = new MemoryStream(64000);
                using (Stream fs = sourceStoryManager.OpenFile(file, OpenFileMode.Read))
                {
                    fs.CopyTo(ms);
                }

                ms.Seek(0, SeekOrigin.Begin);

                // The binary flag chooses LoadBinary or text XML parsing; the root element read is
                // "PanelContent".
                PanelContent content = new XSerializer(binary ?
                    XFile.LoadBinary(ms) : XFile.Create(ms)).Deserialize("PanelContent", (PanelContent)null);

                // A null result is neither added nor deleted.
                if (content != null)
                {
                    if (deserializePanelPosition)
                    {
                        if (DeserializePanelPosition(sourceStoryManager, content))
                            _content.Add(content);
                        else
                            delete = true;
                    }
                    else
                        _content.Add(content);
                }
            }
            catch (Exception e)
            {
                // Any failure during read or parse logs the exception and deletes the file, so the
                // same broken file is not loaded again on the next start.
                ConsoleEx.WriteLine("{0}", e);
                delete = true;
            }

            if (delete)
            {
                // A failed delete is ignored; the panel is simply not loaded.
                try
                {
                    sourceStoryManager.DeleteFile(file);
                }
                catch
                {
                }
            }
        }

        private bool DeserializePanelPosition(StorageManager storageManager, PanelContent content)
        {
            // State file name is the content Guid plus ".bin" in States; for example, Guid "abc"
            // gives States/abc.bin.
            string file = Path.Combine(StateFolder, content.Guid + ".bin");
            bool delete = false;

            try
            {
                using (Stream fs = storageManager.OpenFile(file, OpenFileMode.Read))
                {
                    fs.Seek(0, SeekOrigin.Begin);

                    XSerializer serializer = new XSerializer(XFile.LoadBinary(fs));
                    content.TabPosition = serializer.Deserialize("PanelPosition", -1);
                    content.Selected = serializer.Deserialize("PanelSelected", false);
                    content.Locked = serializer.Deserialize("PanelLocked", false);
                }
            }
            catch(Exception )
            {
                // Any exception while opening or reading marks the state file for deletion, and
                // the caller then drops the panel.
                delete = true;
            }

            if (delete)
            {
                try
                {
                    storageManager.DeleteFile(file);
                }
                catch
                {
                }
            }

            // True only when all three values were read without an exception.
            return !delete;
        }

        /// <summary>
        /// Removes the root MainListState file, every .xml and .tmp file in Panels, and any .bin
        /// file not tied to a registered content with a view. The first step has its own catch; the
        /// others share one, so a failure stops the steps after it.
        /// </summary>
        private void DeleteOldFiles(StorageManager storageManager)
        {
            try
            {
                if (storageManager.FileExists("MainListState"))
                    storageManager.DeleteFile("MainListState");
            }
            catch
            {
            }

            try
            {
                if (!storageManager.DirectoryExists(PanelFolder))
                    return;

                RemoveFiles(storageManager, "*.xml", null);
                RemoveFiles(storageManager, "*.tmp", null);

                RemoveFiles(storageManager, "*.bin", (string fileName) =>
                {
                    // The file name without extension is taken as the Guid; for example,
                    // "Panels/abc.bin" gives "abc".
                    string id = Path.GetFileNameWithoutExtension(fileName);

                    PanelContent content = _content.Find((PanelContent c) => c.Guid == id);
                    // A .bin file survives only if a registered content has that Guid and a live
                    // View.
                    return content == null || content.View == null;
                });
            }
            catch (Exception)
            {
            }
        }

        private void DeleteOldFile(StorageManager storageManager, PanelContent content)
        {
            // The pattern matches every file in Panels whose name starts with the content's Guid,
            // whatever its extension.
            string pattern = Path.Combine(PanelFolder, content.Guid + "*");

            string[] files = storageManager.GetFileNames(pattern);
            foreach (string path in files)
            {
                string xmlFile = Path.Combine(PanelFolder, path);
                string binFile = Path.Combine(PanelFolder, path);

                if (storageManager.FileExists(xmlFile))
                    storageManager.DeleteFile(xmlFile);

                if (storageManager.FileExists(binFile))
                    storageManager.DeleteFile(binFile);
            }
        }

        private void RemoveFiles(StorageManager storageManager, string fileExtension, Func<string, bool> isFileRemove)
        {
            // A null list means nothing is deleted. A null predicate deletes every match, and
            // otherwise only files for which it returns true are deleted.
            string[] oldStaticXmlFiles = storageManager.GetFileNames(Path.Combine(PanelFolder, fileExtension));
            if (oldStaticXmlFiles != null)
            {
                if (isFileRemove != null)
                {
                    foreach (string path in oldStaticXmlFiles)
                    {
                        // The folder is prefixed before calling the predicate, so the predicate
                        // sees a Panels-relative path.
                        string file = Path.Combine(PanelFolder, path);

                        if (isFileRemove(file))
                            storageManager.DeleteFile(file);
                    }
                }
                else
                    foreach (string path in oldStaticXmlFiles)
                    {
                        string file = Path.Combine(PanelFolder, path);
                        storageManager.DeleteFile(file);
                    }
            }
        }

        private void UpdatePanelsPositions()
        {
            foreach (PanelContent content in _content)
                content.UpdateTabPosition();
        }
    }
}
