/*
 * Export options read by Exporter.ExportAsync. CopyDicomOnly limits the copy to DICOMDIR and the
 * DICOM tree, TargetFolder is the destination, and Overwrite chooses between clearing the target
 * and refusing a non-empty one. Only CopyDicomOnly carries DataMember, so a DataContract
 * serializer keeps just that value, while XmlSerializer writes every public property.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Pririren.Data;

namespace Pririren.Catapult.Configuration
{
    [DataContract, Serializable]
    public class ExportConfiguration : IModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region variables
        private bool _copyDicomOnly;
        private string _targetFolder;
        private bool _showExtractedFilesWhenComplete;
        private bool _overwrite;
        #endregion variables

        #region properties
        [DataMember]
        public bool CopyDicomOnly
        {
            get => _copyDicomOnly;
            set
            {
                _copyDicomOnly = value;
                this.Changed();
            }
        }

        public string TargetFolder
        {
            get => _targetFolder;
            set
            {
                _targetFolder = value;
                this.Changed();
            }
        }

        public bool ShowExtractedFilesWhenComplete
        {
            get => _showExtractedFilesWhenComplete;
            set
            {
                _showExtractedFilesWhenComplete = value;
                this.Changed();
            }
        }

        public bool Overwrite
        {
            get => _overwrite;
            set
            {
                _overwrite = value;
                this.Changed();
            }
        }
        #endregion properties

        #region constructor
        /// <summary>
        /// TargetFolder starts null and must be set before exporting, because ExportAsync passes it
        /// to Path.Combine, which throws on null. With Overwrite false, exporting into a folder
        /// that already has content throws instead of deleting it.
        /// </summary>
        public ExportConfiguration()
        {
            _copyDicomOnly = true;
            _targetFolder = null;
            _showExtractedFilesWhenComplete = true;
            _overwrite = false;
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
