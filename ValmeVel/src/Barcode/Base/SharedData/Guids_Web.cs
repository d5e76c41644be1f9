/*
 * Holds GUID string constants, grouped under a nested SMPIntegration class, for web controls and
 * their string resources.
 */
namespace ValmeVel.Barcode.Base.SharedData
{
    public class Guids_Web
    {
        public class SMPIntegration
        {
            public const string GroupedCheckBoxList = "9cdd20a5-413f-358b-b5a7-f5f39c23e083";
            public const string ResourceDetailsEditCtrl = "4E4799EE-0C6B-4bb5-8425-F076285CDB49";
            public const string ResourceDetailsEditCtrlStrings = "F3988CFB-0E47-43e5-BEAC-C9BC540EF384";
        }
    }
}
