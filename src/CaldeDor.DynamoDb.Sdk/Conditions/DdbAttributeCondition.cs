/*
 * Describes a condition on one DynamoDB attribute and builds the parts of a conditional update
 * request: a SET update expression, a map from the name placeholder to the real attribute name, a
 * map from the value placeholder to the item's value, and a condition expression that each
 * subclass supplies. The placeholders stand in for the name and value inside the expressions.
 */
using System.Collections.Generic;
using Amazon.DynamoDBv2.Model;

namespace CaldeDor.DynamoDb.Sdk.Conditions
{
    public abstract class DdbAttributeCondition
    {
        private readonly string _attributeName;
        private readonly string _attributeNamePlaceholder;
        private readonly string _attributeValuePlaceholder;

        /// <summary>
        /// Every instance built through this constructor uses the same two placeholders,
        /// #attributeName and :attributeValue.
        /// </summary>
        protected DdbAttributeCondition(string attributeName) : this(attributeName, "#attributeName", ":attributeValue")
        {
        }

        protected DdbAttributeCondition(string attributeName, string attributeNamePlaceholder, string attributeValuePlaceholder)
        {
            _attributeName = attributeName;
            _attributeNamePlaceholder = attributeNamePlaceholder;
            _attributeValuePlaceholder = attributeValuePlaceholder;
        }

        public string AttributeName
        {
            get { return _attributeName; }
        }

        protected string AttributeNamePlaceholder
        {
            get { return _attributeNamePlaceholder; }
        }

        protected string AttributeValuePlaceholder
        {
            get { return _attributeValuePlaceholder; }
        }

        public virtual string GetUpdateExpression()
        {
            return string.Format("SET {0} = {1}", _attributeNamePlaceholder, _attributeValuePlaceholder);
        }

        public virtual Dictionary<string, string> GetExpressionAttributeNames()
        {
            return new Dictionary<string, string> {{AttributeNamePlaceholder, AttributeName}};
        }

        public virtual Dictionary<string, AttributeValue> GetExpressionAttributeValues(Dictionary<string, AttributeValue> item)
        {
            // The item must contain AttributeName, otherwise the dictionary indexer throws
            // KeyNotFoundException.
            return new Dictionary<string, AttributeValue> {{AttributeValuePlaceholder, item[AttributeName]}};
        }

        public abstract string GetConditionExpression();
    }
}
