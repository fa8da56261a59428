/*
 * Names four build stages, valued 0 for Development up to 3 for Release.
 */
namespace SELVEREN.Common
{
    public enum BuildType
    {
        Development,
        Alpha,
        Beta,
        Release
    }
}
