/*
 * Enum naming two cache modes, Strong and Weak, and nothing else.
 */
namespace ZALNOMEX.LightOne.Cache
{
    public enum CacheMode
    {
        Strong,
        Weak
    }
}
