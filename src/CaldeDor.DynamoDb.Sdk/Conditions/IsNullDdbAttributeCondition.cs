/*
 * Passes only when the stored item lacks the attribute, so the value can be set once but not
 * overwritten under this condition.
 */
namespace CaldeDor.DynamoDb.Sdk.Conditions
{
    public class IsNullDdbAttributeCondition : DdbAttributeCondition
    {
        public IsNullDdbAttributeCondition(string attributeName) : base(attributeName)
        {
        }

        public override string GetConditionExpression()
        {
            return string.Format("attribute_not_exists({0})", AttributeNamePlaceholder);
        }
    }
}
