/*
 * Represents one device row loaded through stored procedures and renders it as an XML fragment.
 * Each static loader takes a caller-supplied SqlConnection, opens it, maps the reader rows with
 * the reader-based constructor, and always closes the connection again in a finally block. The
 * connection must therefore be closed when it is passed in, and it comes back closed even when the
 * call fails.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace GlobalBasics
{
    /// <summary>
    /// In-memory copy of one device record; only the status field can be changed after
    /// construction.
    /// </summary>
    public class Device
    {
        private int deviceID;
        private int shopID;
        private DeviceTypeID.DeviceType deviceType;
        private string deviceLoginID;
        private string themePath;
        private string description;

        private DateTime? timestampLocked;
        private DateTime? timestampLastUpdate;

        #region public read only properties

        public int DeviceID { get { return this.deviceID; } }
        public int ShopID { get { return this.shopID; } }
        public DeviceTypeID.DeviceType DeviceType { get { return this.deviceType; } }
        public string ThemePath { get { return this.themePath; } }
        public string DeviceLoginID { get { return this.deviceLoginID; } }
        /// <summary>
        /// A device counts as locked whenever a lock timestamp is present, whatever its value.
        /// </summary>
        public bool IsLocked { get { return this.timestampLocked.HasValue; } }

        #endregion public read only properties

        #region constructor

        /// <summary>
        /// Not read from the database; it stays "UNKNOWN" unless a caller assigns it, and ToXML
        /// emits it as it stands.
        /// </summary>
        public string status = "UNKNOWN";

        #endregion constructor

        /// <summary>
        /// Maps the current reader row by column name, so every stored procedure feeding this must
        /// return these columns. The two timestamp columns may be DBNull, which becomes a null
        /// DateTime?.
        /// </summary>
        public Device(SqlDataReader rdr)
        {
            this.deviceID = Convert.ToInt32(rdr["DeviceID"]);
            this.deviceLoginID = Convert.ToString(rdr["DeviceLoginID"]);
            this.shopID = Convert.ToInt32(rdr["ShopID"]);
            // Unrecognised type numbers map to Unknown rather than throwing.
            this.deviceType = DeviceTypeID.Set(Convert.ToInt32(rdr["DeviceType"]));
            this.deviceLoginID = Convert.ToString(rdr["DeviceLoginID"]);
            this.description = Convert.ToString(rdr["Description"]);
            this.themePath = Convert.ToString(rdr["Path"]);

            this.timestampLocked = rdr["TimestampLocked"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(rdr["TimestampLocked"]);
            this.timestampLastUpdate = rdr["LastUpdate"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(rdr["LastUpdate"]);

        }

        /// <summary>
        /// Builds the XML by string concatenation, one element per line. Description is wrapped in
        /// CDATA so markup characters in it survive. Null timestamps produce empty elements, and
        /// set ones use the yyyy-MM-dd HH:mm:ss format. ThemePath and DeviceType are not included.
        /// </summary>
        public string ToXML()
        {
            string result = "";

            result += "<device>" + System.Environment.NewLine;
            result += "    <deviceid>" + this.deviceID.ToString() + "</deviceid>" + System.Environment.NewLine;
            result += "    <shopid>" + this.shopID.ToString() + "</shopid>" + System.Environment.NewLine;
            result += "    <deviceloginid>" + this.deviceLoginID + "</deviceloginid>" + System.Environment.NewLine;
            result += "    <status>" + this.status + "</status>" + System.Environment.NewLine;
            result += "    <description><![CDATA[" + this.description + "]]></description>" + System.Environment.NewLine;
            result += "    <timestamplocked>" + (this.timestampLocked.HasValue ? this.timestampLocked.Value.ToString("yyyy-MM-dd HH:mm:ss") : "") + "</timestamplocked>" + System.Environment.NewLine;
            result += "    <lastupdate>" + (this.timestampLastUpdate.HasValue ? this.timestampLastUpdate.Value.ToString("yyyy-MM-dd HH:mm:ss") : "") + "</lastupdate>" + System.Environment.NewLine;
            result += "</device>" + System.Environment.NewLine;

            return result;
        }

        #region public static list methodes
        
        #region public arraylist methodes

        /// <summary>
        /// Load all Devices for a shopID
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="deviceType"></param>
        /// <param name="con"></param>
        /// <returns></returns>
        public static List<Device> Load(int shopID, DeviceTypeID.DeviceType? deviceType, SqlConnection con)
        {
            // Create Command
            SqlCommand cmd = new SqlCommand();
            SqlDataReader rdr = null;
            List<Device> Items = new List<Device>();

            try
            {

                cmd.Connection = con;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "POS.getDeviceList";
                cmd.Parameters.AddWithValue("@ShopId", shopID);
                // A null type or Unknown is sent as null instead of a type number.
                cmd.Parameters.AddWithValue("@DeviceType", (deviceType.HasValue && deviceType.Value != DeviceTypeID.DeviceType.Unknown) ? (int?)deviceType.Value : null);

                // Open throws if the connection is already open, so callers must pass a closed
                // connection.
                cmd.Connection.Open();
                rdr = cmd.ExecuteReader();

                while (rdr.Read())
                {
                    Items.Add(new Device(rdr));
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (rdr != null) rdr.Close();
                // Closes the caller's connection in every case, so it can be passed to the next
                // loader.
                if (con != null) con.Close();
                cmd.Dispose();
            }

            return Items;
        }

        #endregion public arraylist methodes

        /// <summary>
        /// Returns the first row from the redirector lookup, or null when no row matches.
        /// </summary>
        public static Device getDeviceByDeviceLoginID(string deviceLoginID, SqlConnection con)
        {
            // Create Command
            SqlCommand cmd = new SqlCommand();
            SqlDataReader rdr = null;
            Device Item = null;

            try
            {

                cmd.Connection = con;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "REDIRECTOR.getDeviceByDeviceLoginID";
                cmd.Parameters.AddWithValue("@DeviceLoginID", deviceLoginID);

                cmd.Connection.Open();
                rdr = cmd.ExecuteReader();

                if (rdr.Read())
                {
                    Item = new Device(rdr);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (rdr != null) rdr.Close();
                if (con != null) con.Close();
                cmd.Dispose();
            }

            return Item;
        }
        #endregion public static list methodes

        /// <summary>
        /// Same pattern as the login-ID lookup but uses the POS procedure keyed by numeric id; null
        /// when not found.
        /// </summary>
        public static Device getDeviceByDeviceID(int deviceID, SqlConnection con)
        {
            // Create Command
            SqlCommand cmd = new SqlCommand();
            SqlDataReader rdr = null;
            Device Item = null;

            try
            {

                cmd.Connection = con;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "POS.getDeviceByDeviceId";
                cmd.Parameters.AddWithValue("@DeviceID", deviceID);

                cmd.Connection.Open();
                rdr = cmd.ExecuteReader();

                if (rdr.Read())
                {
                    Item = new Device(rdr);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (rdr != null) rdr.Close();
                if (con != null) con.Close();
                cmd.Dispose();
            }

            return Item;
        }
    }
}
