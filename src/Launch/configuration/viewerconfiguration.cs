/*
 * Settings for launching a viewer program next to the DICOM data. Path, WorkingDirectory and
 * Arguments feed the process start info in ViewVM. DecryptDicomToTempStorage and
 * CacheCDRomDataLocally decide whether the data is first exported to a temporary folder. Every
 * property carries DataMember and every setter calls Changed; the explicit
 * IModel.OnPropertyChanged forwards to PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using Pririren.Data;

namespace Pririren.Catapult.Configuration
{
    [DataContract, Serializable]
    public class ViewerConfiguration : IModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region variables
        private string _path;
        private string _workingDirectory;
        private string _arguments;
        private bool _decryptDicomToTempStorage;
        private bool _cacheCDRomDataLocally;
        private long _cacheReserve;
        #endregion variables

        #region properties
        /// <summary>
        /// ViewVM combines this with the source folder, or with the temporary copy when one is
        /// made, so it is relative; a null value makes that Path.Combine throw.
        /// </summary>
        [DataMember]
        public string Path
        {
            get => _path;
            set
            {
                _path = value;
                this.Changed();
            }
        }

        /// <summary>
        /// Blank or whitespace means the source folder itself; any other value is combined with
        /// that folder.
        /// </summary>
        [DataMember]
        public string WorkingDirectory
        {
            get => _workingDirectory;
            set
            {
                _workingDirectory = value;
                this.Changed();
            }
        }

        /// <summary>
        /// Null reaches the process as an empty argument string.
        /// </summary>
        [DataMember]
        public string Arguments
        {
            get => _arguments;
            set
            {
                _arguments = value;
                this.Changed();
            }
        }

        /// <summary>
        /// When true and DICOMDIR is encrypted, ViewVM exports a decrypted copy to a temporary
        /// folder before launching and deletes it after the viewer exits.
        /// </summary>
        [DataMember]
        public bool DecryptDicomToTempStorage
        {
            get => _decryptDicomToTempStorage;
            set
            {
                _decryptDicomToTempStorage = value;
                this.Changed();
            }
        }

        /// <summary>
        /// When true and the entry assembly runs from a CD-ROM, ViewVM copies the data to a
        /// temporary folder first; that copy is decrypted whenever DICOMDIR is encrypted, whichever
        /// flag triggered it.
        /// </summary>
        [DataMember]
        public bool CacheCDRomDataLocally
        {
            get => _cacheCDRomDataLocally;
            set
            {
                _cacheCDRomDataLocally = value;
                this.Changed();
            }
        }

        [DataMember]
        public long CacheReserve
        {
            get => _cacheReserve;
            set
            {
                _cacheReserve = value;
                this.Changed();
            }
        }
        #endregion properties

        #region constructor
        /// <summary>
        /// With these defaults neither temporary-export condition in ViewVM holds, and Path still
        /// has to be supplied before launching.
        /// </summary>
        public ViewerConfiguration()
        {
            _path = null;
            _workingDirectory = null;
            _arguments = null;
            _decryptDicomToTempStorage = false;
            _cacheCDRomDataLocally = false;
            _cacheReserve = 0;
        }
        #endregion constructor

        #region methods
        void IModel.OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(sender, args);
        }
        #endregion methods
    }
}
