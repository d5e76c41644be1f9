/*
 * Groups three public string fields describing one rule condition: field, operator and operand.
 */
using ValmeVel.Barcode.Base.CodeQuality;

namespace ValmeVel.SelectorProviders
{
    internal struct MyRuleCondition
    {
        public string fieldName;
        public string operatorType;
        public string operand;
    }
}
