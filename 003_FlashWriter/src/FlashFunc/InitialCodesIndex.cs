namespace FlashFunc
{
    /// <summary>
    /// Positions in one three-byte initial-code row: register, value, and code type (0 write,
    /// 1 delay).
    /// </summary>
    public enum InitialCodesIndex
    {
        BANK = 0,
        REGISTER_VALUE = 1,
        CODE_TYPE = 2,
    }
}
