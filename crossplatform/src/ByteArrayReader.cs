internal class ByteArrayReader : IItemInfo {
    private byte[] _data;
    private int _position;

    internal ByteArrayReader(byte[] data) {
        _data = data;
        _position = 0;
    }

    int IItemInfo.GetItemCount() {
        // Returns the byte at the cursor and advances past it; a read at or beyond the end throws
        // IndexOutOfRangeException.
        return _data[_position++];
    }

    /// <summary>
    /// Peeks at the current byte without moving the cursor, so repeated calls return the same
    /// value.
    /// </summary>
    int IItemInfo.GetRevision() {
        return _data[_position];
    }

    bool IItemInfo.IsReadOnly() {
        // True while unread bytes remain, i.e. the cursor has not reached the end.
        return _position < _data.Length;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    string IItemInfo.GetLabel() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();

        builder.Append(global::Module.ab<string>(-1157168909)).Append(global::Module.ad<string>(1168114039)).Append(_position);
        builder.Append(global::Module.w<string>(1707237735)).Append(_data.Length).Append(global::Module.q<string>(2095696785));

        foreach (byte value in _data) {
            builder.Append(value).Append(global::Module.aa<string>(2049904105));
        }

        if (_data.Length != 0) {
            // Drops the separator appended after the last byte, assuming that separator is two
            // characters long; an empty buffer has no trailing separator, so nothing is removed.
            builder.Remove(builder.Length - 2, 2);
        }
        builder.Append(global::Module.ae<string>(879384822));
        return builder.ToString();
    }
}
