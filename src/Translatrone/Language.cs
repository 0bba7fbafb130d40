/*
 * Lists the languages a translation file can be assigned to; English is 0, so it is the default of
 * an unassigned field.
 */
namespace Translatrone
{
    public enum Language
    {
        English = 0,
        ChineseSimplified = 1,
        ChineseTraditional = 2,
        French = 3,
        German = 4,
        Italian = 5,
        Japanese = 6,
        Korean = 7,
        Polish = 8,
        Portuguese = 9,
        PortugueseBrasil = 10,
        Russian = 11,
        Spanish = 12,
        SpanishLatin = 13,
        Turkish = 14
    }
}
