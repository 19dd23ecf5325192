/*
 * Reads and writes balancing session files. A file starts with BaseSessionFileHandle's header,
 * whose sixth field is the record count, followed by two Int32 values taken from the first run's
 * HeadPoints and VectorSplitCount options, then one record per captured run. A record holds the
 * length-prefixed OptionBag bytes, the sampling rate, the buffer size, the analog and digital
 * buffers, and the BalanceExtraData fields in a fixed order. Load must read every field in exactly
 * the order Save writes it, and ReadCount rejects counts that can't fit in the bytes that remain.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Calculations;
using Infrastructure.Calculations.Enums;
using Infrastructure.Interfaces;
using MEData = Infrastructure.MeasureExtraData;
using Infrastructure.SessionFileHandles;

namespace VibroDAQ.SessionFileHandles
{
    public sealed class VibroDaqSessionFileHandle : BaseSessionFileHandle
    {
        /// <summary>
        /// Device name written into every header by Touch and Save.
        /// </summary>
        public const string Device = "VibroDAQ";

        private readonly int head;
        private readonly int vectorComponents;

        /// <summary>
        /// Skips the seven header fields in the same order Load reads them. A file without the two
        /// trailing Int32 values, such as one just made by Touch, yields 0 for both.
        /// </summary>
        private VibroDaqSessionFileHandle( string path )
            : base( path )
        {
            using ( var fs = File.OpenRead( this.path ) )
            using ( var br = new BinaryReader( fs ) )
            {
                br.ReadString(); br.ReadString(); br.ReadInt32(); br.ReadString(); br.ReadString();
                br.ReadUInt32(); br.ReadString();
                try { head = br.ReadInt32(); }
                catch ( EndOfStreamException ) { head = 0; }
                try { vectorComponents = br.ReadInt32(); }
                catch ( EndOfStreamException ) { vectorComponents = 0; }
            }
        }

        public int VectorComponents
        {
            get { return vectorComponents; }
        }

        public int Head
        {
            get { return head; }
        }

        public new static ISessionFileHandle Touch( string path, int devMode )
        {
            // The name is the text after the last backslash with ".ses" removed, so
            // "C:\s\rotor.ses" gives "rotor"; a path without a backslash is used whole.
            var nm = path.Substring( path.LastIndexOf( '\\' ) + 1 ).Replace( ".ses", "" );
            path = BaseSessionFileHandle.GetSafePath( path );
            // File.Create truncates, so no old tail bytes of an existing file stay after the new
            // header.
            using ( var fs = File.Create( path ) )
            using ( var bw = new BinaryWriter( fs ) )
            {
                // A new file holds only the header, with zero records and an empty description.
                WriteHeader( bw, 0, VibroDaqSessionFileHandle.Device, nm, devMode, "" );
                bw.Flush();
            }
            return new VibroDaqSessionFileHandle( path );
        }

        public static ISessionFileHandle Open( string path )
        {
            return new VibroDaqSessionFileHandle( path );
        }

        public override IList<Measure> Load( IHardware hardware )
        {
            var result = new List<Measure>();
            using ( var fs = File.OpenRead( this.path ) )
            using ( var rd = new BinaryReader( fs ) )
            {
                rd.ReadString();
                rd.ReadString();
                rd.ReadInt32();
                rd.ReadString();
                rd.ReadString();
                var cnt = rd.ReadUInt32();
                rd.ReadString();
                // Any failure while reading the two trailing header values is ignored, so files
                // without them still load.
                try
                {
                    rd.ReadInt32();
                    rd.ReadInt32();
                }
                catch { }
                for ( var i = 0; i < cnt; ++i )
                {
                    // The option bytes are length-prefixed, and ReadCount keeps that length within
                    // what remains of the stream.
                    var len = ReadCount( rd, 1 );
                    var bytes = new byte[len];
                    rd.Read( bytes, 0, len );
                    // Each record's options replace the hardware's FrozenOptions before its
                    // Measure is built, so after Load they hold the last record's options.
                    using ( var s = new MemoryStream( bytes ) )
                        hardware.FrozenOptions = Infrastructure.OptionBag.Open( s );

                    var d = new MEData.BalanceExtraData();
                    var m = new Measure( hardware, d );
                    result.Add( m );
                    m.SamplingRate = rd.ReadDouble();
                    m.BufferSize = rd.ReadInt32();
                    // The channel count is checked against whole channels: with BufferSize 16 384
                    // each channel is 131 072 bytes, so a count of 2 needs at least 262 144 bytes
                    // left.
                    var cnt1 = ReadCount( rd, ( long )m.BufferSize * sizeof( double ) );
                    m.AnalogBuffer = new List<double[]>( cnt1 );
                    for ( var i1 = 0; i1 < cnt1; ++i1 )
                    {
                        m.AnalogBuffer.Add( new double[m.BufferSize] );
                        for ( var j1 = 0; j1 < m.BufferSize; ++j1 )
                            m.AnalogBuffer[i1][j1] = rd.ReadDouble();
                    }
                    var cnt2 = ReadCount( rd, ( long )m.BufferSize * sizeof( int ) );
                    m.DigitalBuffer = new List<int[]>( cnt2 );
                    for ( var i1 = 0; i1 < cnt2; ++i1 )
                    {
                        m.DigitalBuffer.Add( new int[m.BufferSize] );
                        for ( var j1 = 0; j1 < m.BufferSize; ++j1 )
                            m.DigitalBuffer[i1][j1] = rd.ReadInt32();
                    }
                    d.a = rd.ReadDouble();
                    d.b = rd.ReadDouble();
                    // Each complex value is two doubles, 16 bytes.
                    d.BalanceVector = new Complex[ReadCount( rd, 2 * sizeof( double ) )];
                    for ( var j = 0; j < d.BalanceVector.Length; j++ )
                        d.BalanceVector[j] = new Complex( rd.ReadDouble(), rd.ReadDouble() );
                    d.BalancingClass = ( RotorClass )( rd.ReadInt32() );
                    d.dA = rd.ReadDouble();
                    d.dB = rd.ReadDouble();
                    d.HeadPointCount = rd.ReadInt32();
                    d.HeadTestShift = rd.ReadInt32();
                    d.l = rd.ReadDouble();
                    d.Mass = rd.ReadDouble();
                    d.MassPlace = ( PlaceType )( rd.ReadInt32() );
                    d.MassTest = rd.ReadDouble();
                    d.MeasurementNumber = rd.ReadInt32();
                    d.PlanesCount = rd.ReadInt32();
                    var cnt4 = ReadCount( rd, sizeof( int ) );
                    d.PlaneSensor = new int[cnt4];
                    for ( var j = 0; j < cnt4; ++j )
                        d.PlaneSensor[j] = rd.ReadInt32();
                    d.RotorDisbalance = ( RotorDisbalance )( rd.ReadInt32() );
                    d.RotorSpeed = rd.ReadDouble();
                    d.s = rd.ReadDouble();
                    d.SyncAddress = rd.ReadInt32();
                    d.SyncCount = rd.ReadInt32();
                    d.Type = ( RotorType )( rd.ReadInt32() );
                    d.VectorSplitCount = rd.ReadInt32();
                }
            }
            return result;
        }

        /// <summary>
        /// Throws InvalidDataException for a negative count or for one whose items couldn't fit in
        /// the rest of the stream. An itemSize below 1 is treated as 1, so a zero BufferSize
        /// doesn't cause a division by zero.
        /// </summary>
        private static int ReadCount( BinaryReader rd, long itemSize )
        {
            var count = rd.ReadInt32();
            var stream = rd.BaseStream;
            var remaining = stream.Length - stream.Position;
            if ( count < 0 || count > remaining / Math.Max( itemSize, 1L ) )
                throw new InvalidDataException( "Session file is corrupt." );
            return count;
        }

        public override void Save( IList<Measure> history )
        {
            // History keeps a null slot for a run not captured yet; only captured runs are saved.
            history = history.Where( h => h != null ).ToList();
            using ( var fs = File.OpenWrite( path ) )
            using ( var bw = new BinaryWriter( fs ) )
            {
                BaseSessionFileHandle.WriteHeader( bw, history.Count, VibroDaqSessionFileHandle.Device,
                                       name, devMode, this.Description );
                // With no runs, both header values are written as 0.
                if ( history.Count > 0 )
                {
                    bw.Write( history[0].CaptureOptions.IntOption( "HeadPoints" ) );
                    bw.Write( history[0].CaptureOptions.IntOption( "VectorSplitCount" ) );
                }
                else
                {
                    bw.Write( 0 );
                    bw.Write( 0 );
                }
                foreach ( var h in history )
                {
                    var bytes = new byte[0];
                    using ( var s = new MemoryStream() )
                    {
                        h.CaptureOptions.Save( s );
                        bytes = s.ToArray();
                    }
                    bw.Write( bytes.Length );
                    bw.Write( bytes, 0, bytes.Length );

                    bw.Write( h.SamplingRate );
                    bw.Write( h.BufferSize );
                    bw.Write( h.AnalogBuffer.Count );
                    foreach ( var ab in h.AnalogBuffer )
                        foreach ( var b in ab )
                        {
                            bw.Write( b );
                        }
                    bw.Write( h.DigitalBuffer.Count );
                    foreach ( var db in h.DigitalBuffer )
                        foreach ( var d in db )
                            bw.Write( d );

                    // Every saved run must carry BalanceExtraData with BalanceVector and
                    // PlaneSensor set, or the writes below throw.
                    var ext = h.ExtraData as MEData.BalanceExtraData;
                    bw.Write( ext.a );
                    bw.Write( ext.b );
                    // The length is written before each variable-size list so that Load can size
                    // its arrays.
                    bw.Write( ext.BalanceVector.Length );
                    foreach ( var c in ext.BalanceVector )
                    {
                        bw.Write( c.real );
                        bw.Write( c.imaginary );
                    }
                    bw.Write( ( int )( ext.BalancingClass ) );
                    bw.Write( ext.dA );
                    bw.Write( ext.dB );
                    bw.Write( ext.HeadPointCount );
                    bw.Write( ext.HeadTestShift );
                    bw.Write( ext.l );
                    bw.Write( ext.Mass );
                    bw.Write( ( int )( ext.MassPlace ) );
                    bw.Write( ext.MassTest );
                    bw.Write( ext.MeasurementNumber );
                    bw.Write( ext.PlanesCount );
                    bw.Write( ext.PlaneSensor.Length );
                    foreach ( var p in ext.PlaneSensor )
                        bw.Write( p );
                    bw.Write( ( int )( ext.RotorDisbalance ) );
                    bw.Write( ext.RotorSpeed );
                    bw.Write( ext.s );
                    bw.Write( ext.SyncAddress );
                    bw.Write( ext.SyncCount );
                    bw.Write( ( int )( ext.Type ) );
                    bw.Write( ext.VectorSplitCount );

                }
                bw.Flush();
            }
        }
    }
}
