using Microsoft.Win32;
using SmartFrame.Basic.CANSpec;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CANSpecReader.NORVOLINHandling
{
    class HandleNORVOLINData
    {
        public Dictionary<string, NORVOLINFile> OpenNORVOLINFiles()
        {
            Dictionary<string, NORVOLINFile> canSpecs = new Dictionary<string, NORVOLINFile>();

            var fileDialog = new OpenFileDialog();
            fileDialog.Multiselect = true;
            fileDialog.Filter = "CANSpec |*.norvolin";

            bool? openGraph = fileDialog.ShowDialog();
            if (openGraph == true)
            {
                List<string> fileNames = fileDialog.FileNames.ToList();
                canSpecs = CreateNORVOLINDic(fileNames);
            }

            // nur true wenn mindestens eine gültige norvolinDatei geladen wurde
            if (canSpecs == null || !canSpecs.Any() || !canSpecs.Any())
            {
                return null;
            }
            
            return canSpecs;
        }

        public Dictionary<string, NORVOLINFile> CreateNORVOLINDic(List<string> fileNames)
        {
            Dictionary<string, byte[]> canSpecs = LoadNORVOLINFile(fileNames);
            return ReadNORVOLINFile(canSpecs);
        }

        /// <summary>
        /// Any exception while building specs discards every file read so far and yields null, the
        /// same as "nothing valid".
        /// </summary>
        private Dictionary<string, NORVOLINFile> ReadNORVOLINFile(Dictionary<string, byte[]> canSpecs)
        {
            try
            {
                if (!canSpecs.Any())
                {
                    return null;
                }
                Dictionary<string, NORVOLINFile> canSpecDefinitions = new Dictionary<string, NORVOLINFile>();
                foreach (KeyValuePair<string, byte[]> item in canSpecs)
                {
                    NORVOLINFile canSpec = GetCANSpecDefinition(item.Key, item.Value);
                    if(canSpec != null)
                    {
                        canSpecDefinitions.Add(item.Key, canSpec);
                    }                
                }
                if (canSpecDefinitions.Any())
                {
                    return canSpecDefinitions;
                }

            }
            catch { }

            return null;
        }

        /// <summary>
        /// Returns null for buffers under four bytes so the version read below cannot run past the
        /// end.
        /// </summary>
        private NORVOLINFile GetCANSpecDefinition(string fileName, byte[] Buffer)
        {
            if (Buffer == null || Buffer.Length < 4)
            {
                return null;
            }
            // The first four bytes, read as a little-endian Int32 on this platform, act as the
            // format version; files below 2000 are dropped rather than passed to NORVOLINFile.Create.
            if(BitConverter.ToInt32(Buffer,0) < 2000)
            {
                return null;
            }
            return NORVOLINFile.Create(Buffer, true);
        }

        private Dictionary<string, byte[]> LoadNORVOLINFile(List<string> FileNames)
        {
            Dictionary<string, byte[]> canSpecs = new Dictionary<string, byte[]>();

            foreach (string fileName in FileNames)
            {
                
                FileStream fileStream = null;
                try
                {
                    fileStream = File.OpenRead(fileName);
                    if (fileStream == null)
                    {
                        return null;
                    }
                    fileStream.Position = 0;

                    byte[] Buffer = new byte[fileStream.Length];
                    // A single Read of the whole length assumes one call fills the buffer; (int)
                    // limits files to 2 GB.
                    fileStream.Read(Buffer, 0, (int)fileStream.Length);
                    // Add throws on a repeated path, and the empty catch then skips that duplicate
                    // silently.
                    canSpecs.Add(fileName, Buffer);

                }
                catch
                {
                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                    }
                }
            }
            return canSpecs;
        }

        private bool SaveFile(ViewModel.FileViewModel fileView)
        {
            if (!fileView.Changed)
            { // wenn nicht geändert so passt die Datei so
                return true;
            }

            // sonst muss die Datei angepasst/erstellt werden
            byte[] Buffer = fileView.NORVOLINFile.Value.WriteNORVOLIN2Byte(); // write CanSpecDefinition to byte[]
            // Write errors are not caught here and propagate to the save methods' callers.
            File.WriteAllBytes(fileView.NORVOLINFile.Key, Buffer); // get the filename from the fileView
            // GotSaved runs only after the write returned, so a failed write leaves the view
            // marked as changed.
            fileView.GotSaved(); // Quasi die Datei 'gleich neu laden'
            
            return true;
        }
        public bool SaveNORVOLINFile(List<ViewModel.FileViewModel> norvolinFileViews)
        {
            List<ViewModel.FileViewModel> savedFilesView = new List<ViewModel.FileViewModel>();
            foreach (ViewModel.FileViewModel item in norvolinFileViews)
            {
                if(!item.Changed)
                {
                    savedFilesView.Add(item); // wenn nicht geändert so zähl ihn einfach als Gespeichert
                    continue;
                }
                if(SaveFile(item))
                {
                    savedFilesView.Add(item); // wenn erfolgreich geänder so füg ihn zur Liste der Gespeicherten Dateien hinzu
                }
            }

            // True means at least one file was left unsaved, not that saving succeeded; an empty
            // list returns false.
            return norvolinFileViews.Except(savedFilesView).Any(); // wenn eine exestiert welche im filter'View nicht gespeichert wurde so gebe true zurück
            
        }
        public bool SaveAsNORVOLINFile(List<ViewModel.FileViewModel> norvolinFileViews)
        {

            List<ViewModel.FileViewModel> savedFilesView = new List<ViewModel.FileViewModel>();
            foreach (ViewModel.FileViewModel item in norvolinFileViews)             // iteration über alle einzelnen FileViews 
            {
                if (!item.Changed)
                {
                    savedFilesView.Add(item); // wenn nicht geändert so zähl ihn einfach als Gespeichert
                    continue;
                }

                // One dialog per changed file; unchanged files are counted as saved without
                // asking.
                SaveFileDialog fileDialog = new SaveFileDialog();
                fileDialog.Filter = "CANSpec |*.norvolin";
                bool? saveAs = fileDialog.ShowDialog(); 
                if (saveAs == true)    // wenn der Speichern-Dialog nicht abgebrochen wird 
                {                          
                    // The key is replaced before SaveFile, because SaveFile writes to the key's
                    // path; after this the view points at the new file even if writing fails.
                    item.NORVOLINFile = new KeyValuePair<string, NORVOLINFile>(fileDialog.FileName, item.NORVOLINFile.Value); // sorgt hier dafür dass jetzt die Datei unter einem anderem Dateinamen 
                                                                                                                  // gespeicert wird und deswegen ausgetauscht werden muss 
                    
                    if (SaveFile(item))
                    {
                        savedFilesView.Add(item); // wenn erfolgreich geänder so füg ihn zur Liste der Gespeicherten Dateien hinzu
                    }
                }                
            }


            // Files whose dialog was cancelled stay out of savedFilesView, so cancelling any
            // dialog makes this return true.
            return norvolinFileViews.Except(savedFilesView).Any(); // wenn eine exestiert welche im filter'View nicht gespeichert wurde so gebe true zurück

        }
    }
}
