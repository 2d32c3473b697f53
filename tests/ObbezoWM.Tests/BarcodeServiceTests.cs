/*
 * Checks how BarcodeService.Resolve turns a raw scan into a Barcode: GS1 scans with or without
 * brackets and group separators, SSCC pallet codes, HIBC codes and plain text. Each case runs
 * against a fresh repository of two stock barcodes. A product is known only when the stock code
 * taken from the scan matches a stored Value; otherwise the result is Unknown.
 */
using Xunit;
using Obbezo.WM.Models.Coordinators;
using Obbezo.WM.Models.Infrastructure;

namespace ObbezoWM.Tests;

/// <summary>
/// Scans resolved by BarcodeService against the barcodes held locally.
/// </summary>
public class BarcodeServiceTests
{
    const char GS = (char)29;

    /// <summary>
    /// The GTIN-14 in the GS1 cases (05012345678900) matches the first row once its leading zero is
    /// dropped. The HIBC cases match the second row through the product code PROD.
    /// </summary>
    static BarcodeService Service()
    {
        var repo = new InMemoryRepository(
            new Barcode { Value = "5012345678900", DisplayName = "WIDGET", Type = BarcodeType.StockItem },
            new Barcode { Value = "PROD", DisplayName = "PROD", Type = BarcodeType.StockItem });
        return new BarcodeService(repo, new AppDataCoordinator(null, repo, null));
    }

    /// <summary>
    /// Traced expectations: 17 250600 has day 00, read as the month's last day, so 2025-06-30. 3102
    /// 001250 carries two decimals, so 12.5. AI 37 followed by 10 gives a count of 10. With no
    /// quantity field the quantity is 1. A GS character ends each variable-length field.
    /// </summary>
    [Theory]
    [InlineData("(01)05012345678900(10)LOT42(17)250600", "5012345678900", "LOT42", null, 1.0, "2025-06-30")]
    [InlineData("0105012345678900" + "10LOT42\u001d" + "3102001250", "5012345678900", "LOT42", null, 12.5, null)]
    [InlineData("\u001d0105012345678900" + "21SER9\u001d" + "17261231" + "3710", "5012345678900", null, "SER9", 10.0, "2026-12-31")]
    public async Task Gs1_scan_of_a_known_product_gives_its_batch_serial_quantity_and_date(string scan, string stockCode, string batch, string serial, double quantity, string useBy)
    {
        var barcode = await Service().Resolve(scan);

        Assert.Equal(BarcodeType.Complex, barcode.Type);
        Assert.Equal(stockCode, barcode.BarCodeStockCode);
        Assert.Equal(batch, barcode.BarCodeBatchNumber);
        Assert.Equal(serial, barcode.BarCodeSerialNumber);
        Assert.Equal(batch ?? serial, barcode.BarCodeBatchSerialNumber);
        Assert.Equal((decimal)quantity, barcode.BarCodeQuantity);
        Assert.Equal(useBy == null ? DateTime.MinValue : DateTime.Parse(useBy), barcode.BarCodeUseByDate);
    }

    [Theory]
    [InlineData("00350123451234567894", BarcodeType.Pallet, "350123451234567894")]
    [InlineData("(01)04000000000001(10)X1", BarcodeType.Unknown, "4000000000001")]
    [InlineData("NOT-A-GS1-CODE", BarcodeType.Unknown, "NOT-A-GS1-CODE")]
    public async Task Gs1_scan_without_a_known_product(string scan, BarcodeType type, string displayName)
    {
        var barcode = await Service().Resolve(scan);

        Assert.Equal(type, barcode.Type);
        Assert.Equal(displayName, barcode.DisplayName);
    }

    /// <summary>
    /// $$8 carries a two-digit quantity (05, so 5) ahead of the lot. $$3 carries a YYMMDD date
    /// (250630) ahead of it. /14D carries a YYYYMMDD expiry.
    /// </summary>
    [Theory]
    [InlineData("+A123PROD1", 0.0, null, null)]
    [InlineData("+A123PROD1/$$8057LOT42", 5.0, "LOT42", null)]
    [InlineData("+A123PROD1/$$3250630LOT42", 0.0, "LOT42", "2025-06-30")]
    [InlineData("+A123PROD1/$LOT42/14D20261231", 0.0, "LOT42", "2026-12-31")]
    public async Task Hibc_scan_of_a_known_product(string scan, double quantity, string batch, string useBy)
    {
        var barcode = await Service().Resolve(scan);

        Assert.Equal(BarcodeType.Complex, barcode.Type);
        Assert.Equal("PROD", barcode.BarCodeStockCode);
        Assert.Equal((decimal)quantity, barcode.BarCodeQuantity);
        Assert.Equal(batch, barcode.BarCodeBatchSerialNumber);
        Assert.Equal(useBy == null ? DateTime.MinValue : DateTime.Parse(useBy), barcode.BarCodeUseByDate);
    }

    [Fact]
    public async Task Hibc_scan_of_an_unknown_product_keeps_its_product_code()
    {
        var barcode = await Service().Resolve("+A123OTHER1");

        Assert.Equal(BarcodeType.Unknown, barcode.Type);
        Assert.Equal("OTHER", barcode.Value);
    }
}
