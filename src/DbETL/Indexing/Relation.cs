/// <summary>
/// Internal enum whose three values are Equal, GreaterThan and LessThan.
/// </summary>
internal enum Relation
{
    Equal,
    GreaterThan,
    LessThan
}
