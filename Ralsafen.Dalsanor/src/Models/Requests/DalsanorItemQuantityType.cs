using System.Text.Json.Serialization;

namespace Ralsafen.Dalsanor.Models.Requests
{
    /// <summary>
    /// Represents the available types of item code formats.
    /// </summary>
    public enum ItemCodeType
    {
        /// <summary>
        /// Represents plain text data without any special formatting or encoding.
        /// </summary>
        PlainText = 0,

        /// <summary>
        /// Represents barcode data in the EAN-8 format.
        /// </summary>
        BarcodeEAN8 = 1,

        /// <summary>
        /// Represents a barcode value encoded in the EAN-13 format.
        /// </summary>
        BarcodeEAN13 = 2,

        /// <summary>
        /// Represents a service code used to identify a specific service or operation.
        /// </summary>
        ServiceCode = 3,


        /// <summary>
        /// Represents a code used for credit payments.
        /// </summary>
        CrediPayment = 5,

        Traditional = PlainText,
    }

    /// <summary>
    /// Represents the available types of item quantities for inventory or measurement purposes.
    /// </summary>
    public enum ItemQuantityType
    {
        /// <summary>
        /// Represents individual units or quantities of items.
        /// </summary>
        Pieces = 0,

        /// <summary>
        /// Represents a measurement unit of mass, specifically kilograms.
        /// </summary>
        Kilograms = 1,

        /// <summary>
        /// Represents a measurement unit for volume, specifically liters.
        /// </summary>
        liters = 2,

        /// <summary>
        /// Represents a measurement unit for length, specifically meters.
        /// </summary>
        Meters = 3,

        /// <summary>
        /// Represents an area measurement unit, specifically square meters.
        /// </summary>
        SquareMeters = 4,

        /// <summary>
        /// Represents a measurement unit of volume, specifically cubic meters.
        /// </summary>
        CubeMeters = 5,

        Piece = Pieces
    }
}
