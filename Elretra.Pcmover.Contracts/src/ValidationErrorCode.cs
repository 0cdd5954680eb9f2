namespace Elretra.Pcmover.Contracts
{
  /// <summary>
  ///  Error codes returned from the Validation server
  /// </summary>
  public enum ValidationErrorCode
  {
    /// <summary>
    /// The trailing notes give each value in hexadecimal, so 10 shows as A.
    /// </summary>
    None = 0, // Excel: 0
    Generic = 1, // Excel: 1
    InvalidParameter = 2, // Excel: 2
    Unauthorized = 3, // Excel: 3
    Database = 4, // Excel: 4
    SerialNum = 5, // Excel: 5
    NoLicenses = 6, // Excel: 6
    WrongVersion = 7, // Excel: 7
    WrongEdition = 8, // Excel: 8
    Obsolete = 9, // Excel: 9
    LicenseReuse = 10, // Excel: A
    Internet = 999 // Excel: unknown
  }
}
