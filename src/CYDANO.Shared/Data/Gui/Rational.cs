/*
 * A fraction stored as its numerator and denominator as given: it is not reduced, and a zero
 * denominator is not checked.
 */
namespace CYDANO.Shared.Data.Gui
{
    public class Rational
    {
        public Rational()
        {
        }

        public Rational(int num, int den)
        {
            Num = num;
            Den = den;
        }

        public int Num { get; set; }

        public int Den { get; set; }
    }
}
