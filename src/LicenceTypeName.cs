using System;

namespace LicenseControlLib
{
    public static class LicenceTypeName
    {
        /// <summary>
        /// A value that is not a LicenceTypeEnum gives None.
        /// </summary>
        public static LicenceTypeEnum toLicenseTypeEnum(int value)
        {
            return Enum.IsDefined(typeof(LicenceTypeEnum), value) ? (LicenceTypeEnum)value : LicenceTypeEnum.None;
        }
    }
}
