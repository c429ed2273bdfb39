/*
 * Holds user identity, access rights and client details as static fields, so one set is shared by
 * the whole process.
 */
using System.Collections.Generic;
using SYVORA;

namespace TelvoNex.SystemInfo
{
    public static class NsUserInfo
    {
        public static int Id;
        public static int VcUserId;
        public static string UserName;
        public static string UserFullName;
        public static List<AccessRight> AccessRights;
        public static int VcClientId;
        public static string VcClient;
        public static string VcClientCode;
    }
}
