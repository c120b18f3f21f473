/*
 * A resource named by its asset name that Update refreshes.
 */
namespace JalroTo.MG
{
    public interface IUpdateableResource
    {
        string AssetName { get; }

        void Update();
    }
}
