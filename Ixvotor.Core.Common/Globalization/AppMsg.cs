namespace Ixvotor.Core.Globalization
{
    /// <summary>
    /// Shmoo message numbers; callers build the key as "_" + number.
    /// </summary>
    public enum AppMsg
    {
        SHMOO_70127 = 70127,
        SHMOO_80024 = 80024,
        SHMOO_80025 = 80025,
        SHMOO_80026 = 80026,
        SHMOO_80027 = 80027,
    }
}
