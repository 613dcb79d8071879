/*
 * Parses an ASCII-decoded XML packet into a list of state variable records, built in the
 * constructor and read through StateVariables. Initialise scans for elements named NAME, VALUE and
 * VALID in any letter case. Once all three are non-empty, it adds a record, clears the three
 * strings and passes the record to the viewer if one is given. A parse error is published and ends
 * the scan, and records already added are kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Torrimex.Toolkit.ExceptionManagement;

namespace Torrimex.Obdatra.UDPChannelDataListener
{
    /// <summary>
    /// Overview: Internal UDPChannel Data packet class.
    /// </summary>
    internal class UDPChannelDataPacket : IUDPChannelDataPacket
    {
        private IList<UDPStateVariableData> _StateVariables;
        public IList<UDPStateVariableData> StateVariables
        {
            get { return _StateVariables; }
        }

        internal UDPChannelDataPacket( byte[] packet, UDPPacketViewer viewer )
        {
            _StateVariables = new List<UDPStateVariableData>();
            Initialise( packet, viewer );
        }

        private void Initialise( byte[] packet, UDPPacketViewer viewer )
        {
            string msg = System.Text.Encoding.ASCII.GetString( packet );
            StringReader theReader = new StringReader(msg);
            XmlTextReader reader = new XmlTextReader( theReader );
            reader.DtdProcessing = DtdProcessing.Ignore;
            reader.XmlResolver = null;

            string name = string.Empty;
            string value = string.Empty;
            string valid = string.Empty;
            // Kept across nodes with the three strings, so the VALID element may come before or
            // after the name and value of its record.
            UDPStateVariableState udpStateVariableState = UDPStateVariableState.NotValid;

            try
            {
                while (reader.Read())
                {

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name.ToUpper().Equals( "NAME" ))
                        {
                            name = reader.ReadString();
                        }

                        if (reader.Name.ToUpper().Equals( "VALUE" ))
                        {
                            value = reader.ReadString();

                            // this is a hack for saving empty strings (data in xml message is corrupted after
                            // conversion to string if string is empty)
                            if (value == string.Empty)
                            {
                                // An empty VALUE is stored as the word "empty" so that the
                                // non-empty test below can pass; it is turned back into an empty
                                // string just before the record is built.
                                value = "empty";
                            }
                        }

                        if (reader.Name.ToUpper().Equals( "VALID" ))
                        {
                            valid = reader.ReadString();
                            // Only the exact text "1" counts as valid; any other text, "true"
                            // included, gives NotValid.
                            udpStateVariableState = valid == "1" ? UDPStateVariableState.Valid : UDPStateVariableState.NotValid;
                        }

                    }

                    // A record is emitted only once all three strings are set, and a NAME read
                    // again before then overwrites the earlier one. Example: NAME a, VALUE 5,
                    // VALID 1 gives the record a=5 Valid.
                    if (name != string.Empty && value != string.Empty && valid != string.Empty)
                    {
                        if (value == "empty")
                        {
                            value = string.Empty;
                        }

                        UDPStateVariableData data = new UDPStateVariableData( name, value, udpStateVariableState );
                        _StateVariables.Add( data );
                        // Clearing all three makes the next record start from nothing, so no field
                        // carries over into it.
                        name = string.Empty;
                        value = string.Empty;
                        valid = string.Empty;

                        if (viewer != null)
                        {
                            viewer.Update( data );
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On malformed XML the loop stops here, and the records added before the error
                // stay in StateVariables.
                ExceptionManager.Publish( ex );
            }
            finally
            {
                reader.Close();
                theReader.Close();
            }
        }
    }
}
