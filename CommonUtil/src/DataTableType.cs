/*
 * Nine values numbered 0 to 8 by order; reordering changes them.
 */
namespace CommonUtil
{
    public enum DataTableType
    {
        GetRoleList,
        GetUserList,
        GetUserNullRole,
        GetAllMenuFunc,
        GetAllSpecRight,
        GetRoleMenuFunc,
        GetRoleSpecRight,
        GetUserMenuFunc,
        GetUserSpecRight
    }
}
