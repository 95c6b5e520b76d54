// Stand-in for BackofficeInterface, the backoffice's plug-in contract (another product's assembly, not here):
// only the members that TlogStructs calls. The calling program's plug-in implements them.
namespace BackofficeInterface
{
    public interface IDayReport
    {
        int StationNo { get; set; }
        byte PosNo { get; set; }
        int TlogNo { get; set; }
    }

    public interface IShiftReport
    {
        int StationNo { get; set; }
        byte PosNo { get; set; }
        int TlogNo { get; set; }
        byte ShiftNo { get; set; }
    }

    public interface IOperatorReport
    {
        int StationNo { get; set; }
        byte PosNo { get; set; }
        int TlogNo { get; set; }
        int ShiftNo { get; set; }
        int OperatorNo { get; set; }
    }

    public interface IStationDataConfiguration
    {
        string GetConnectionString();
    }

    public interface IBarcode { }
    public interface IFixedValue { }
    public interface IFixedValueDatabase { }
    public interface IOtherPaymentList { }
    public interface ISalePrice { }
    public interface IShopItemReceiving { }
    public interface ITlogDataRecordDatabase { }
    public interface IVatCode { }
    public interface IVatCodeList { }
    public interface IWithDrawalList { }
}
