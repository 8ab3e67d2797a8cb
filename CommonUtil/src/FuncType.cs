namespace CommonUtil
{
    /// <summary>
    /// Operations on roles and user rights. AddUserRoleId and DelUserRoleId change a user's role
    /// link, not the role itself.
    /// </summary>
    public enum FuncType
    {
        /// <summary>
        /// 增加角色
        /// </summary>
        AddRole,
        /// <summary>
        /// 删除角色
        /// </summary>
        DelRole,
        /// <summary>
        /// 添加用户的角色Id
        /// </summary>
        AddUserRoleId,
        /// <summary>
        /// 删除用户的角色Id
        /// </summary>
        DelUserRoleId,
        /// <summary>
        /// 更新角色权限
        /// </summary>
        UpdateRoleRight,
        /// <summary>
        /// 更新账套用户权限
        /// </summary>
        UpdateUserRight,
        /// <summary>
        /// 增加特殊权限
        /// </summary>
        AddSpecRight,
        /// <summary>
        /// 删除特殊权限
        /// </summary>
        DelSpecRight

    }
}
