namespace Obbezo.WM.Models.Stock;

/// <summary>
/// Enum values follow declaration order, so reordering members changes stored numbers.
/// </summary>
public enum BOMItemType
{
    Component,
    StockedBuiltItem,
    PhantomBuiltItem,
    BuiltorBought,
    Both,
    Manufactured
}

public enum TraceableType
{
    NonTraceable,
    Serial,
    Batch,
    Basic,
    BatchItem,
    BatchNumber,
    BatchSerial,
    Complex,
    FullPallet,
    NoTraceableType,
    NonSerial,
    None,
    NotTaraceable,
    SerialNumber,
    SerialNumbers
}
