using System;
using System.Collections.Specialized; //NameValueCollection

/// <summary>
/// Each call creates a command, writes any arguments, calls awo, then reads the reply. Reads must
/// follow the exact order the backend writes them.
/// </summary>
public sealed class PageClient : RecordGateway {
    public PageClient(NativeBridge bridge, byte[] key) : base(bridge, key) { }

    public Page FetchCurrentPage() {
        BinaryStream result = CreateCommand( StringTable.wd(1285508405) , false );
            result.awo();
        return (Page) result.avv();
    }
    public string GetTextByHandle(System.IntPtr data) {
        BinaryStream request = CreateCommand( StringTable.wd(1285508395) , false );

        // The handle is written at pointer width. Casting IntPtr to int in a 64-bit process throws
        // OverflowException when the value does not fit.
        if(Environment.Is64BitProcess) {
            request.abd((long) data);
        }
        else {
            request.abd((int) data);
        }

        request.awo();
        string result = request.awb();

        return result;
    }
    public string GetTextByName(string info) {
        BinaryStream request = CreateCommand( StringTable.wd(1285508441) , false );
            request.abd(info);

        request.awo();
        string result = request.awb();

        return result;
    }
    public bool HasPage(string info) {
        BinaryStream request = CreateCommand( StringTable.wd(1285508465) , false);
            request.abd(info);

        request.awo();
        bool result = request.abd();
        return result;
    }
    public void Refresh() {

        BinaryStream request = CreateCommand(StringTable.wd(1285508453) , false);
        request.awo();

    }
    
    public PageSummary GetPageSummary() { 
        BinaryStream result = CreateCommand(StringTable.wd(1285508456) , false);
        result.awo();

        // Field order is fixed: a string, an int, then three strings.
        string acount = result.awb();
        int serial = result.avx();
        string name = result.awb();
        string secret = result.awb();
        string group = result.awb();

        return new PageSummary(acount, serial, name, secret, group);

    }
    public PageList GetPageList() { 
        BinaryStream result = CreateCommand(StringTable.wd(1285508486) , false);
        result.awo();

        // The entry count comes first and presizes the list. A zero count returns an empty list.
        uint param = result.awf();
        PageList information = new PageList();
        information.Capacity = (int) param;
        for(int i = 0; i < param; ++i) {
            // Each entry is two strings, symbol first and then value.
            string symbol = result.awb();
            string val    = result.awb();
            PageItem inf = new PageItem(symbol, val);
            information.Add(inf);
        }
        return information;
    }
    public PageInfoList GetPageEntries() { 
        BinaryStream result = CreateCommand( StringTable.wd(1285508530) , false );
        result.awo();
        uint param = result.awf();
        PageInfoList information = new PageInfoList();
        information.Capacity = (int) param;
        for(int i = 0; i < param; ++i) {
            PageInfo inf = ReadRecord(result);
            information.Add(inf);
        }
        return information;
    }

    public PageInfo GetPageInfo(string data) {
        BinaryStream request = CreateCommand(StringTable.wd(1285508527) , false);
        // The argument must be written before awo. The reply is then read the same way as in
        // GetPageEntries.
        request.abd(data);
        request.awo();
        return ReadRecord(request);

    }
}
