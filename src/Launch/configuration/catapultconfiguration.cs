/*
 * Root settings object combining a ViewerConfiguration and an ExportConfiguration, both built with
 * their defaults by the constructor. LoadConfiguration reads it with XmlSerializer, which uses
 * public read/write properties and the parameterless constructor rather than the DataContract
 * attributes. Setters store the value and then call Changed. The explicit IModel.OnPropertyChanged
 * member forwards to PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Pririren.Data;

namespace Pririren.Catapult.Configuration
{
    [DataContract, Serializable]
    public class CatapultConfiguration : IModel
    {
        public event PropertyChangedEventHandler PropertyChanged;
        #region variables
        private ViewerConfiguration _viewerConfiguration;
        private ExportConfiguration _exportConfiguration;
        #endregion variables

        #region properties
        [DataMember]
        public ViewerConfiguration ViewerConfiguration
        {
            get => _viewerConfiguration;
            set
            {
                _viewerConfiguration = value;
                this.Changed();
            }
        }

        [DataMember]
        public ExportConfiguration ExportConfiguration
        {
            get => _exportConfiguration;
            set
            {
                _exportConfiguration = value;
                this.Changed();
            }
        }
        #endregion properties

        #region constructor
        public CatapultConfiguration()
        {
            _viewerConfiguration = new ViewerConfiguration();
            _exportConfiguration = new ExportConfiguration();
        }
        #endregion constructor

        #region methods
        void IModel.OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(sender, args);
        }

        /// <summary>
        /// Exceptions from opening or deserializing are swallowed and yield a fresh default object;
        /// a null configPath, a missing file and malformed XML all return defaults, so callers
        /// cannot tell a default from a loaded file. Elements absent from the XML keep the
        /// constructor's defaults.
        /// </summary>
        public static CatapultConfiguration LoadConfiguration(string configPath)
        {
            CatapultConfiguration config;
            try
            {
                using (Stream model = System.IO.File.OpenRead(configPath))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(CatapultConfiguration));
                    config = (CatapultConfiguration)serializer.Deserialize(model);
                }
            }
            catch (Exception)
            {
                config = new CatapultConfiguration();
            }
            return config;
        }
        #endregion methods
    }
}
