// Stand-in for the host application's data-cache and global data assemblies: a DataSet is read
// from an XML file named after its type in the application's base folder.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Torrimex.Obdatra.DataCaching
{
    public class DataCache
    {
        private static readonly DataCache _Instance = new DataCache();
        public static DataCache Instance
        {
            get { return _Instance; }
        }

        private readonly Dictionary<Type, DataSet> _DataSets = new Dictionary<Type, DataSet>();

        /// <summary>
        /// The cached DataSet of that type, read on first call from "type name.xml"; null when
        /// there is no such file.
        /// </summary>
        public DataSet GetDataSet(Type dataSetType)
        {
            lock (_DataSets)
            {
                DataSet dataSet;
                if (!_DataSets.TryGetValue(dataSetType, out dataSet))
                {
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dataSetType.Name + ".xml");
                    if (!File.Exists(path))
                        return null;
                    dataSet = (DataSet)Activator.CreateInstance(dataSetType);
                    dataSet.ReadXml(path);
                    _DataSets[dataSetType] = dataSet;
                }
                return dataSet;
            }
        }
    }
}

namespace Torrimex.Obdatra.Data.GlobalData
{
    /// <summary>
    /// Typed DataSet with one table, Setting, keyed by SettingName.
    /// </summary>
    public class SounderNetworkSettings : DataSet
    {
        private readonly SettingDataTable _Setting = new SettingDataTable();

        public SounderNetworkSettings()
        {
            DataSetName = "SounderNetworkSettings";
            Tables.Add(_Setting);
        }

        public SettingDataTable Setting
        {
            get { return _Setting; }
        }

        public class SettingDataTable : DataTable
        {
            public SettingDataTable() : base("Setting")
            {
                DataColumn name = Columns.Add("SettingName", typeof(string));
                Columns.Add("SettingDefaultValue", typeof(string));
                PrimaryKey = new DataColumn[] { name };
            }

            public SettingRow FindBySettingName(string settingName)
            {
                return (SettingRow)Rows.Find(settingName);
            }

            protected override Type GetRowType()
            {
                return typeof(SettingRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new SettingRow(builder);
            }
        }

        public class SettingRow : DataRow
        {
            internal SettingRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string SettingDefaultValue
            {
                get { return (string)this["SettingDefaultValue"]; }
            }
        }
    }
}
