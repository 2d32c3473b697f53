// Stands in for NdefLibrary: NDEF messages and records (NFC Forum NDEF 1.0) and the well-known Text record (RTD Text), to and from their bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace NdefLibrary.Ndef
{
    public class NdefRecord
    {
        public enum TypeNameFormatType : byte { Empty, NfcRtd, Mime, Uri, ExternalRtd, Unknown, Unchanged, Reserved }

        public TypeNameFormatType TypeNameFormat { get; set; }
        public byte[] Type { get; set; } = new byte[0];
        public byte[] Id { get; set; } = new byte[0];
        public virtual byte[] Payload { get; set; } = new byte[0];
    }

    public class NdefTextRecord : NdefRecord
    {
        public NdefTextRecord()
        {
            TypeNameFormat = TypeNameFormatType.NfcRtd;
            Type = new[] { (byte)'T' };
        }

        public string LanguageCode { get; set; } = "en";
        public string Text { get; set; } = "";

        // Status byte (bit 7 set for UTF-16, bits 5-0 the length of the language code), language code, text.
        public override byte[] Payload
        {
            get
            {
                var lang = Encoding.ASCII.GetBytes(LanguageCode);
                // Always UTF-8 in this stub; NdefLibrary's text record can also encode its text as
                // UTF-16.
                return new[] { (byte)lang.Length }.Concat(lang).Concat(Encoding.UTF8.GetBytes(Text)).ToArray();
            }
            set
            {
                int langLength = value[0] & 0x3F;
                LanguageCode = Encoding.ASCII.GetString(value, 1, langLength);
                var encoding = (value[0] & 0x80) != 0 ? Encoding.BigEndianUnicode : Encoding.UTF8;
                Text = encoding.GetString(value, 1 + langLength, value.Length - 1 - langLength);
            }
        }
    }

    public class NdefMessage : List<NdefRecord>
    {
        const byte MB = 0x80, ME = 0x40, SR = 0x10, IL = 0x08;

        public byte[] ToByteArray()
        {
            var bytes = new MemoryStream();
            for (int i = 0; i < Count; i++)
            {
                var r = this[i];
                var payload = r.Payload;
                byte header = (byte)r.TypeNameFormat;
                if (i == 0) header |= MB;
                if (i == Count - 1) header |= ME;
                if (payload.Length < 256) header |= SR;
                if (r.Id.Length > 0) header |= IL;
                bytes.WriteByte(header);
                bytes.WriteByte((byte)r.Type.Length);
                if (payload.Length < 256)
                    bytes.WriteByte((byte)payload.Length);
                else
                    bytes.Write(new[] { (byte)(payload.Length >> 24), (byte)(payload.Length >> 16), (byte)(payload.Length >> 8), (byte)payload.Length });
                if (r.Id.Length > 0) bytes.WriteByte((byte)r.Id.Length);
                bytes.Write(r.Type);
                bytes.Write(r.Id);
                bytes.Write(payload);
            }
            return bytes.ToArray();
        }

        // Chunked records (CF) are not joined.
        public static NdefMessage FromByteArray(byte[] bytes)
        {
            var message = new NdefMessage();
            int p = 0;
            while (p < bytes.Length)
            {
                byte header = bytes[p++];
                int typeLength = bytes[p++];
                int payloadLength = (header & SR) != 0 ? bytes[p++] : (bytes[p++] << 24) | (bytes[p++] << 16) | (bytes[p++] << 8) | bytes[p++];
                int idLength = (header & IL) != 0 ? bytes[p++] : 0;
                var tnf = (NdefRecord.TypeNameFormatType)(header & 0x07);
                var type = bytes.Skip(p).Take(typeLength).ToArray();
                p += typeLength;
                // Text records come back already typed as NdefTextRecord in this stub; NdefLibrary
                // returns plain NdefRecord objects to be converted.
                var record = tnf == NdefRecord.TypeNameFormatType.NfcRtd && type.SequenceEqual(new[] { (byte)'T' }) ? new NdefTextRecord() : new NdefRecord();
                record.TypeNameFormat = tnf;
                record.Type = type;
                record.Id = bytes.Skip(p).Take(idLength).ToArray();
                p += idLength;
                record.Payload = bytes.Skip(p).Take(payloadLength).ToArray();
                p += payloadLength;
                message.Add(record);
                if ((header & ME) != 0)
                    break;
            }
            return message;
        }
    }
}
