/*
 * Matches an item against a string; the shown implementations compare their Description.
 */
namespace UnattendUtils.Components
{
    public interface IPropertyValue
    {
        bool IsEqual(string value);
    }
}
