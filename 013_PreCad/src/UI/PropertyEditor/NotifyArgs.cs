/*
 * Change-notification payloads for the property editor. The base type carries nothing and prints
 * "None", while the attribute subtype carries an ID and a value that Set overwrites in place.
 */
namespace PreCad.UI.PropertyEditor
{
	public class NotifyArgs
	{
		public static readonly NotifyArgs Empty = new NotifyArgs();
		public override string ToString()
		{
			return "None";
		}
	}

	public class ShapeAttributeNotifyArgs : NotifyArgs
	{
		public int AttributeID { get; private set; }
		public object AttributeValue { get; private set; }
		public ShapeAttributeNotifyArgs(int attributeID, object attributeValue)
		{
			AttributeID = attributeID;
			AttributeValue = attributeValue;
		}
		internal void Set(int attributeID, object attributeValue)
		{
			AttributeID = attributeID;
			AttributeValue = attributeValue;
		}
		public override string ToString()
		{
			return $"{AttributeID} {AttributeValue}";
		}
	}
}
