namespace PhotoSelector
{
    /// <summary>
    /// The TIFF/EXIF data type codes of a property item's Type.
    /// </summary>
    public enum ExifDataTypes
    {
        UnsignedByte = 1,
        AsciiStrings = 2,
        UnsignedShort = 3,
        UnsignedLong = 4,
        UnsignedRational = 5,
        SignedByte = 6,
        Undefined = 7,
        SignedShort = 8,
        SignedLong = 9,
        SignedRational = 10,
        SingleFloat = 11,
        DoubleFloat = 12
    }
}
