/*
 * Two values, White as 0 and Black as 1, by order.
 */
namespace CommonUtil
{
    public enum DefaultColor
    {
        White,
        Black
    }
}
