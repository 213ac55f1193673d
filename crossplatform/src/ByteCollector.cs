internal class ByteCollector : IProgressReceiver {
    private System.Collections.Generic.List<byte> _bytes;

    internal ByteCollector() {
        _bytes = new System.Collections.Generic.List<byte>();
    }

    void IProgressReceiver.ReportProgress(int value) {
        // Keeps only the low 8 bits of the value, so 300 is stored as 44.
        _bytes.Add((byte)value);
    }

    internal byte[] ToArray() {
        byte[] result = new byte[_bytes.Count];

        _bytes.CopyTo(result);
        return result;
    }
}
