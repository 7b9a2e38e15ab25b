/*
 * Money format choices numbered from one: Calculation 1, Pay 2, Long 3.
 */
namespace manager
{
    public enum MoneyFormatVariants { Calculation = 1, Pay, Long };
}
