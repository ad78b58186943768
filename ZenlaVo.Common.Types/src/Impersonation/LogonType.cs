namespace ZenlaVo.Common.Types.Impersonation
{
    public enum LogonType
    {
        //            LogonUser用 logon types
        //Logon types: LOGON32_LOGON_INTERACTIVE = 2, LOGON32_LOGON_NETWORK,LOGON32_LOGON_BATCH, LOGON32_LOGON_SERVICE, LOGON32_LOGON_UNLOCK等
        //Interactive..Logging on interactively. This logon type is intended for users who will be interactively using the computer, such as a user being logged on by a terminal server, remote shell, or similar process. This logon type has the additional expense of caching logon information for disconnected operations, so is inappropriate for some client/server applications, such as a mail server.
        //Network..Logging on as a network user. This logon type is intended for high performance servers to authenticate plaintext passwords.The LogonUser function does not cache credentials for this logon type.
        //Batch..Logging on as a batch-queue job. This logon type is intended for batch servers, where processes may be executing on behalf of a user without their direct intervention. This type is also for higher performance servers that process many plaintext authentication attempts at a time, such as mail or Web servers. The LogonUser function does not cache credentials for this logon type.
        //Service..Logging on as a service. Indicates a service-type logon. The account provided must have the service privilege enabled.
        //Unlock..Valid only for unlock operations.This logon type is valid only for unlock operations, and the credentials are not used to create a new session.
        //NetworkCleartext..This logon type preserves the name and password in the authentication package.
        //NewCredentials..This logon type preserves the name and password in the authentication package. The LogonUser function returns a primary token that does not impersonate the specified user, but instead creates a new logon session with the same local identifier that is currently in use. The new logon session has the same local authentication identity as the DLR host, but uses different authentication credentials for a network connection.
        Interactive = 2,
        /// <summary>
        /// Numbering continues implicitly from Interactive 2, giving Network 3, Batch 4 and Service
        /// 5. Inserting or reordering members would shift these numbers away from the LogonUser
        /// constants.
        /// </summary>
        Network,
        Batch,
        Service,
        /// <summary>
        /// The enum skips 6. The explicit 7 sets Unlock, and from it NetworkCleartText becomes 8
        /// and NewCredentials 9.
        /// </summary>
        Unlock = 7,
        NetworkCleartText,
        /// <summary>
        /// This is 9 only because the explicit Unlock = 7 comes before it.
        /// </summary>
        NewCredentials
    }
}
