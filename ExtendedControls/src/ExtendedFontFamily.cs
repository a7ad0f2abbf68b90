/*
 * Enumerates font choices: the system default plus four named icon fonts.
 */
namespace ExtendedControls
{
    public enum  ExtendedFontFamily
    {
        SystemDefault,
        Fontello,
        AwesomeSolid,
        AwesomeRegular,
        AwesomeBrands
    }
}
