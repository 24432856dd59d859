namespace CALRIBEX.LANVARO.Model.DataFilter
{
    /// <summary>
    /// Points at the content a data filter is applied for.
    /// </summary>
    public class ContentPointer
    {
    }
}
