/*
 * Declares PTYPE with eight values: length, text, multiline text, yes/no, number, integer,
 * distance and area.
 */
namespace LightningProtection
{
    public enum PTYPE
    {
        LENGTH,
        TEXT,
        MULTILINETEXT,
        YESNO,
        NUMBER,
        INTEGER,
        DISTANCE,
        AREA
    }
}
