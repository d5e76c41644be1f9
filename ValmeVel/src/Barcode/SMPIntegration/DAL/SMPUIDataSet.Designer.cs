namespace ValmeVel.Barcode.SMPIntegration.DAL
{
    using System.Data;

    /// <summary>
    /// Typed DataSet of the console's pickers: Picker (Guid, Name) rows.
    /// </summary>
    public class SMPUIDataSet : DataSet
    {
        private readonly PickerDataTable tablePicker = new PickerDataTable();

        public SMPUIDataSet()
        {
            DataSetName = "SMPUIDataSet";
            Tables.Add(tablePicker);
        }

        public PickerDataTable Picker
        {
            get { return tablePicker; }
        }

        public class PickerDataTable : DataTable
        {
            public PickerDataTable() : base("Picker")
            {
                Columns.Add("Guid", typeof(string));
                Columns.Add("Name", typeof(string));
            }

            public DataRow AddPickerRow(string Guid, string Name)
            {
                return Rows.Add(Guid, Name);
            }
        }
    }
}
