namespace Talberex.Int.Model.Service
{
    /// <summary>
    /// Values of the 0/1 flag columns (isActive, isShown, isRead, isVerified, isBanned, isApproved, isRejected).
    /// </summary>
    public static class Flag
    {
        public const int ACTIVE = 1;
        public const int NOTACTIVE = 0;
    }
}
