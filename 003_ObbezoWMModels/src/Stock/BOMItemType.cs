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

/// <summary>
/// The wire sends 0, 1 or 2; the other names are twins the screens use.
/// </summary>
public enum TraceableType
{
    NonTraceable,
    Serial,
    Batch,
    Basic = NonTraceable, None = NonTraceable, NoTraceableType = NonTraceable, NotTaraceable = NonTraceable, FullPallet = NonTraceable,
    SerialNumber = Serial, SerialNumbers = Serial, NonSerial = Serial,
    BatchItem = Batch, BatchNumber = Batch, BatchSerial = Batch, Complex = Batch
}
