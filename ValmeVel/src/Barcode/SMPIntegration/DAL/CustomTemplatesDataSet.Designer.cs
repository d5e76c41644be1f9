namespace ValmeVel.Barcode.SMPIntegration.DAL
{
    using System;
    using System.Data;

    /// <summary>
    /// Typed DataSet of the custom (non-standard) barcode templates: CustomTemplate (Guid, Name).
    /// </summary>
    public class CustomTemplatesDataSet : DataSet
    {
        private readonly CustomTemplateDataTable tableCustomTemplate = new CustomTemplateDataTable();

        public CustomTemplatesDataSet()
        {
            DataSetName = "CustomTemplatesDataSet";
            Tables.Add(tableCustomTemplate);
        }

        public CustomTemplateDataTable CustomTemplate
        {
            get { return tableCustomTemplate; }
        }

        public class CustomTemplateDataTable : TypedTableBase<CustomTemplateRow>
        {
            public CustomTemplateDataTable()
            {
                TableName = "CustomTemplate";
                Columns.Add("Guid", typeof(Guid));
                Columns.Add("Name", typeof(string));
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new CustomTemplateRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(CustomTemplateRow);
            }
        }

        public class CustomTemplateRow : DataRow
        {
            internal CustomTemplateRow(DataRowBuilder rb) : base(rb)
            {
            }

            public Guid Guid
            {
                get { return (Guid)this["Guid"]; }
            }

            public string Name
            {
                get { return (string)this["Name"]; }
            }
        }
    }
}
