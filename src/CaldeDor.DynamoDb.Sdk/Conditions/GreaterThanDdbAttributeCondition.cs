/*
 * Passes when the stored item lacks the attribute or its stored value is less than the incoming
 * one, so updates can only raise it.
 */
namespace CaldeDor.DynamoDb.Sdk.Conditions
{
    public class GreaterThanDdbAttributeCondition : DdbAttributeCondition
    {
        public GreaterThanDdbAttributeCondition(string attributeName) : base(attributeName)
        {
        }

        public override string GetConditionExpression()
        {
            return string.Format("attribute_not_exists({0}) OR {0} < {1}", AttributeNamePlaceholder, AttributeValuePlaceholder);
        }
    }
}
