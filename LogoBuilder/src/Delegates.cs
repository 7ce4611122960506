/*
 * Progress callbacks: one takes a percent, the other a value out of a maximum.
 */
namespace LogoBuilder
{
    public delegate void ProgressHadler(int percent);

    public delegate void IntProgressHadler(int value, int max);
}
