/*
 * Turns backend page queries into typed methods. Each method builds a command from an identifier
 * looked up through StringTable, may write one argument, sends the command and decodes the reply
 * into a Page, string, bool or record type. A single BinaryStream object carries both the request
 * and its reply, so all writes must come before Send and all reads after it. GetPageEntries and
 * GetPageInfo both decode records through ReadRecord, so a change to the record layout affects
 * both methods.
 */
using System;
using System.Collections.Specialized; //NameValueCollection

/// <summary>
/// Each call creates a command, writes any arguments, calls Send, then reads the reply. Reads must
/// follow the exact order the backend writes them.
/// </summary>
public sealed class PageClient : RecordGateway {
    public PageClient(NativeBridge bridge, byte[] key) : base(bridge, key) { }

    public Page FetchCurrentPage() {
        BinaryStream result = CreateCommand( StringTable.wd(1285508405) , false );
            result.Send();
        // The reply is one byte, and the cast to Page does not check that the byte is a defined
        // Page value.
        return (Page) result.ReadByte();
    }
    public string GetTextByHandle(System.IntPtr data) {
        BinaryStream request = CreateCommand( StringTable.wd(1285508395) , false );

        // The handle is written as 8 bytes in a 64-bit process and 4 bytes in a 32-bit one, so its
        // width on the wire follows this process's pointer size.
        if(Environment.Is64BitProcess) {
            request.Write((long) data);
        }
        else {
            request.Write((int) data);
        }

        request.Send();
        string result = request.ReadString();

        return result;
    }
    public string GetTextByName(string info) {
        BinaryStream request = CreateCommand( StringTable.wd(1285508441) , false );
            request.Write(info);

        request.Send();
        string result = request.ReadString();

        return result;
    }
    public bool HasPage(string info) {
        BinaryStream request = CreateCommand( StringTable.wd(1285508465) , false);
            request.Write(info);

        request.Send();
        bool result = request.ReadBoolean();
        return result;
    }
    /// <summary>
    /// Sends a command that has no arguments and reads no reply.
    /// </summary>
    public void Refresh() {

        BinaryStream request = CreateCommand(StringTable.wd(1285508453) , false);
        request.Send();

    }
    
    public PageSummary GetPageSummary() { 
        BinaryStream result = CreateCommand(StringTable.wd(1285508456) , false);
        result.Send();

        string name = result.ReadString();
        // The count is read as a 4-byte signed integer between the name and the title strings.
        int count = result.ReadInt32();
        string title = result.ReadString();
        string author = result.ReadString();
        string date = result.ReadString();

        return new PageSummary(name, count, title, author, date);

    }
    public PageList GetPageList() { 
        BinaryStream result = CreateCommand(StringTable.wd(1285508486) , false);
        result.Send();

        // The reply starts with an unsigned count, and each entry after it is two strings: symbol
        // first, then value. For example, a count of 2 means four strings follow. A count of zero
        // gives an empty list.
        uint count = result.ReadUInt32();
        PageList list = new PageList();
        list.Capacity = (int) count;
        for(int i = 0; i < count; ++i) {
            string symbol = result.ReadString();
            string val    = result.ReadString();
            PageItem item = new PageItem(symbol, val);
            list.Add(item);
        }
        return list;
    }
    public PageInfoList GetPageEntries() { 
        BinaryStream result = CreateCommand( StringTable.wd(1285508530) , false );
        result.Send();
        uint count = result.ReadUInt32();
        PageInfoList list = new PageInfoList();
        list.Capacity = (int) count;
        for(int i = 0; i < count; ++i) {
            // ReadRecord must consume exactly one record so that the next pass of the loop starts
            // at the following one.
            PageInfo item = ReadRecord(result);
            list.Add(item);
        }
        return list;
    }

    public PageInfo GetPageInfo(string data) {
        BinaryStream request = CreateCommand(StringTable.wd(1285508527) , false);
        // The argument must be written before Send. The reply is then read the same way as in
        // GetPageEntries.
        request.Write(data);
        request.Send();
        return ReadRecord(request);

    }
}
