namespace GarroVik
{
    /// <summary>
    /// 踢下线的类型
    /// </summary>
    public enum KnockoutTypeEnum
    {
        /// <summary>
        /// None is 0. The knockout reasons are explicit values from 1 to 13.
        /// </summary>
        None = 0,
        ChangedPwd = 1,//修改密码踢下线
        Unbunding = 2, //手动取消关联踢下线
        RefreshTokeFail = 3,//refreshToken失败
        KickedoutUser = 4,//被管理员踢下线，剔除设备
        DeleteUser = 5,//被管理员删除
        ObserverInvalid = 6,//授权失效（升级）
        DisableAccount = 7, //普通子账户被禁用
        UserRoleChanged = 8, //用户角色发生变化
        EnterpriseUserOverdue = 9, //企业版用户已到期
        KnockoutByDeleteMainUser = 10, //主账户被删除
        KnockoutRSAccountNotExists = 11, //域名为xxx的RS账户不存在
        KnockoutUserAttribleChanged = 12,//用户的属性发生变化
        SwitchAccount = 13, //切换账号
    }
}
