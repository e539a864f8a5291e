// Kind of an ItemData; no value is named by the scripts yet.
public enum ItemType
{
}
