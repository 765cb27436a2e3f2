/*
 * Exposes one settable ShouldUpdate flag, which timeline event posting sets true.
 */
namespace Moon
{
    public interface IDriven
    {
        bool ShouldUpdate { get; set; }
    }
}
