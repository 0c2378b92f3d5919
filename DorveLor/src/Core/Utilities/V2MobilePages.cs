using System;

namespace DorveLor.Core.Utilities
{
    /// <summary>
    /// Ids of the app's menu elements that project settings are attached to.
    /// </summary>
    public static class V2MobilePages
    {
        public static readonly Guid ReferralSubMenu = new Guid("f4c062f9-2eda-424e-99f4-43a1d957cba9");
    }
}
