/*
 * Names data-size units from bytes up to terabytes, with implicit values 0 (B) through 4 (TB).
 */
namespace Install.Utilites
{
    public enum UnitType
    {
        B,
        KB,
        MB,
        GB,
        TB,
    }
}
