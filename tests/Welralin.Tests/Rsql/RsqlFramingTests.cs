/*
 * Builds server frames by hand, feeds them to HistoryDataParser in chunks of several sizes and
 * collects what the parser hands to a recording processor. Recorder tags each callback: HC for
 * begin and end data, H: for bodies, OP for OP messages. Parse starts the parser's working thread,
 * pushes the chunks, waits up to ten seconds for each message until the expected count arrives,
 * then disposes the parser.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using RSQLClient;
using RSQLClient.Interfaces;
using Xunit;

namespace Welralin.Tests.Rsql
{
    // The server framing that RSQLClient's DataParser reads (class byte, length, type, body), on
    // bytes built here and fed to the history parser.
    public class RsqlFramingTests
    {
        class Recorder : IHistoryMessagesProcesor
        {
            public readonly BlockingCollection<string> Messages = new BlockingCollection<string>();
            public void ProcessHistoryBeginEnd(byte[] data, int dataSize) => Messages.Add("HC" + Encoding.ASCII.GetString(data, 0, dataSize));
            public void ProcessHistoryBody(byte[] data, int dataSize) => Messages.Add("H:" + Encoding.ASCII.GetString(data, 0, dataSize));
            public void ProcessMessageCompleted() { }
            public void OnMessageOP(string message) => Messages.Add("OP" + message);
        }

        static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

        static byte[] Zlib(byte[] data)
        {
            // The stream is read only after the ZLibStream is disposed, because disposing it
            // writes out the last compressed block.
            var output = new MemoryStream();
            using (var zlib = new ZLibStream(output, CompressionLevel.Optimal))
            {
                zlib.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }

        // Classes '1', '4', '5' count the type in the length; '2' and '3' have no type of their own.
        static byte[] Frame(char messageClass, string type, byte[] payload)
        {
            // Frame('1', "HC", ",A,START") has length 2+8 = 10, written as 00010, which gives
            // "100010HC" followed by the payload; class 5 writes seven digits.
            int length = type.Length + payload.Length;
            return Ascii(messageClass + length.ToString(messageClass == '5' ? "0000000" : "00000") + type).Concat(payload).ToArray();
        }

        static List<string> Parse(byte[] stream, int chunk, int expected)
        {
            var recorder = new Recorder();
            var parser = new HistoryDataParser(recorder);
            parser.StartWorkingThread();
            for (int i = 0; i < stream.Length; i += chunk)
            {
                // The last chunk may be shorter, so the count passed is capped at the bytes that
                // remain.
                parser.AddMessage(stream.Skip(i).Take(chunk).ToArray(), Math.Min(chunk, stream.Length - i));
            }
            var messages = new List<string>();
            // Messages arrive from the parser's own thread, so the loop waits on the collection
            // instead of reading it right after the last AddMessage.
            while (messages.Count < expected && recorder.Messages.TryTake(out var message, TimeSpan.FromSeconds(10)))
            {
                messages.Add(message);
            }
            parser.Dispose();
            return messages;
        }

        [Fact]
        public void EveryClassParsesTheSameAtAnySplit()
        {
            byte[] stream = new[]
            {
                Frame('1', "HC", Ascii(",A,START")),
                Frame('2', "", Zlib(Ascii("OP,B"))),
                Frame('3', "", Zlib(Frame('1', "HC", Ascii(",C")).Concat(Frame('1', "HC", Ascii(",D"))).ToArray())),
                Frame('4', "H0", Zlib(Ascii("body4"))),
                Frame('5', "H1", Zlib(Ascii("body5"))),
                Frame('1', "HB", new byte[0]),
                Frame('1', "HC", Ascii(",E"))
            }.SelectMany(f => f).ToArray();
            var expected = new[] { "HC,A,START", "OP,B", "HC,C", "HC,D", "H:body4", "H:body5", "HC,E" };

            // Chunks of 1, 2, 5 and 13 bytes split frames inside headers and bodies, and the whole
            // stream in one piece must give the same list.
            foreach (int chunk in new[] { 1, 2, 5, 13, stream.Length })
            {
                Assert.Equal(expected, Parse(stream, chunk, expected.Length));
            }
        }

        [Fact]
        public void BrokenPackedMessageIsDroppedAndTheStreamGoesOn()
        {
            // Payloads that do not unpack are dropped without stopping the parser, so only the
            // class 1 frame after them is recorded.
            byte[] stream = Frame('2', "", Ascii("not zlib")).Concat(Frame('3', "", Ascii("nor this"))).Concat(Frame('1', "HC", Ascii(",E"))).ToArray();

            Assert.Equal(new[] { "HC,E" }, Parse(stream, 4, 1));
        }
    }
}
