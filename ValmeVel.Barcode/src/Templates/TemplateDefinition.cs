/*
 * Holds a template's ID, name, group ID, XML and Xpd text as public fields set by the constructor.
 * Group supplies fixed GUIDs for the View, Update, Create, Search and Audit template groups.
 */
using System;

namespace ValmeVel.Barcode.Templates
{
    public class TemplateDefinition
    {


        public class Group
        {
            public static readonly Guid View = new Guid("08870c44-1785-421b-892c-0169132002c3");

            public static readonly Guid Update = new Guid("eb4ab1bf-251f-4963-8fa1-ab59709a4bbd");

            public static readonly Guid Create = new Guid("5eec5f5c-bf2e-4e51-a6b0-fee436d2f731");

            public static readonly Guid Search = new Guid("46ba4806-0f25-4dc6-b4f0-26bf8c2d3a65");

            public static readonly Guid Audit = new Guid("8f4b15b6-0cf5-4d19-985f-88e8c97f550f");
        }

        #region Structure/Enrich

        /// <summary>
        /// Stores the arguments as given, without checks, and the fields stay writable.
        /// </summary>
        public TemplateDefinition(Guid id, string name, Guid groupId, string xml, string xpd)
        {
            Id = id;
            Name = name;
            GroupId = groupId;
            Xml = xml;
            Xpd = xpd;
        }

        #endregion

        #region Properties

        public Guid Id;

        public string Name;

        public Guid GroupId;

        public string Xml;

        public string Xpd;

        #endregion
    }
}
