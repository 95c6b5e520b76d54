/*
 * Session record for a POS client, with helpers to generate session IDs and stored-procedure calls
 * to load, create, update, reconnect and close sessions. Every database method opens the
 * connection it is given and closes it in finally, so the connection must be closed on entry.
 * Create, Update and Reconnect turn any exception into a false result, while the lookup and close
 * methods rethrow.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace GlobalBasics.Session
{
    public class POSSession
    {
        public string SessionID;
        public string BYODevideID = null;
        public int? ShopID = null;
        public int? UserID = null;
        public int? DeviceID = null;
        public string IPAddress = null;
        public string LocalIPAddress = null;

        // Create sessionID from Shop ID, User ID, current time and random bytes
        public static string Create(int shopID, int userID)
        {
            byte[] randomBytes = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(randomBytes);
            }
            // Example with shopID 12 and userID 7: "0000000012" + "A" (12 is even) + "0000000007"
            // + "X" (12 % 5 = 2, which is less than 3), followed by the local time and 24 base64
            // characters from the 16 random bytes. This string is then hashed.
            string shopPart = shopID.ToString("0000000000") + (shopID % 2 == 0 ? "A" : "B") + userID.ToString("0000000000") + (shopID % 5 < 3 ? "X" : "Y") + System.DateTime.Now.ToString("yyyyMMddHHmmss") + Convert.ToBase64String(randomBytes);

            return Create(shopPart);
        }

        /// <summary>
        /// Creates an Hash with MD5 CSP.
        /// </summary>
        /// <param name="input">String you want to hash.</param>
        /// <returns>Hashed string.</returns>
        public static string Create(string input)
        {
            // Hashes the ASCII bytes of the input, so any non-ASCII characters are replaced before
            // hashing. The 16 digest bytes are written as upper-case hex with "X2", giving 32
            // characters.
            MD5 md5Hasher = MD5.Create();

            byte[] bytesToHash = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] data = md5Hasher.ComputeHash(bytesToHash);

            StringBuilder sBuilder = new StringBuilder();

            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("X2"));
            }
            return sBuilder.ToString();
        }



        #region Database access

        /// <summary>
        /// Returns null both when no row exists and when the row has a closed timestamp, so callers
        /// cannot tell a closed session from a missing one. IPAddress and LocalIPAddress are not
        /// filled in.
        /// </summary>
        public static POSSession GetBySessionID(string sessionID, SqlConnection con)
        {
            // Create Command
            SqlCommand cmd = new SqlCommand();
            SqlDataReader rdr = null;
            POSSession pos = null;
            Boolean result = false;

            try
            {
                cmd.Connection = con;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "POS.getSessionBySessionID";
                cmd.Parameters.AddWithValue("@SessionID", sessionID);

                cmd.Connection.Open();
                rdr = cmd.ExecuteReader();

                if (rdr.Read())
                {
                    pos = new POSSession();
                    pos.SessionID = sessionID;
                    pos.ShopID = Convert.ToInt32(rdr["ShopID"]);
                    pos.UserID = Convert.ToInt32(rdr["UserID"]);
                    pos.BYODevideID = Convert.ToString(rdr["BYODeviceID"]);

                    // Only DeviceID may be DBNull here; a null ShopID or UserID column would
                    // throw.
                    pos.DeviceID = rdr["DeviceID"] == DBNull.Value ? (int?)null : Convert.ToInt32(rdr["DeviceID"]);

                    if (rdr["TimestampClosed"] != DBNull.Value)
                    {
                        pos = null;
                    }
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

            return pos;
        }

        /// <summary>
        /// Inserts this session using its current field values, with unset nullable ids passed as
        /// null. Returns true only if the call completes, and any failure returns false without
        /// rethrowing.
        /// </summary>
        public bool Create(SqlConnection con)
        {
            // Create Command
            SqlCommand cmd = new SqlCommand();
            SqlDataReader rdr = null;
            bool result = false;

            try
            {
                cmd.Connection = con;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "POS.createSession";
                cmd.Parameters.AddWithValue("@SessionID", this.SessionID);
                cmd.Parameters.AddWithValue("@ShopId", this.ShopID);
                cmd.Parameters.AddWithValue("@UserID", this.UserID);
                cmd.Parameters.AddWithValue("@DeviceID", this.DeviceID);
                cmd.Parameters.AddWithValue("@IPAddress", this.IPAddress);
                cmd.Parameters.AddWithValue("@LocalIPAddress", this.LocalIPAddress);

                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
            }
            finally
            {
                if (rdr != null) rdr.Close();
                if (con != null) con.Close();
                cmd.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Sends the id fields only; the IP addresses are not part of the update. Failures also
        /// return false.
        /// </summary>
        public bool Update(SqlConnection con)
        {
            // Create Command
            SqlCommand cmd = new SqlCommand();
            SqlDataReader rdr = null;
            bool result = false;

            try
            {
                cmd.Connection = con;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "POS.updateSession";
                cmd.Parameters.AddWithValue("@SessionID", this.SessionID);
                cmd.Parameters.AddWithValue("@ShopId", this.ShopID);
                cmd.Parameters.AddWithValue("@UserID", this.UserID);
                cmd.Parameters.AddWithValue("@DeviceID", this.DeviceID);

                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
            }
            finally
            {
                if (rdr != null) rdr.Close();
                if (con != null) con.Close();
                cmd.Dispose();
            }

            return result;
        }

        /// <summary>
        /// On success, refreshes DeviceID, ShopID and UserID from the returned row. The IPAddress
        /// parameter hides the field of the same name, so the field is not updated. Returns false
        /// when no row comes back or the call fails.
        /// </summary>
        public bool Reconnect(SqlConnection con, string IPAddress)
        {
            // Create Command
            SqlCommand cmd = new SqlCommand();
            SqlDataReader rdr = null;
            bool result = false;

            try
            {
                cmd.Connection = con;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "POS.reconnectSession";
                cmd.Parameters.AddWithValue("@SessionID", this.SessionID);
                cmd.Parameters.AddWithValue("@IPAddress", IPAddress);

                cmd.Connection.Open();
                rdr = cmd.ExecuteReader();

                if (rdr.Read())
                {
                    this.DeviceID = rdr["DeviceID"] == DBNull.Value ? (int?)null : Convert.ToInt32(rdr["DeviceID"]);
                    this.ShopID = Convert.ToInt32(rdr["ShopID"]);
                    this.UserID = Convert.ToInt32(rdr["UserID"]);

                    result = true;
                }
            }
            catch (Exception ex)
            {
                result = false;
            }
            finally
            {
                if (rdr != null) rdr.Close();
                if (con != null) con.Close();
                cmd.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Unlike Create and Update, any failure here is rethrown after the connection is closed.
        /// </summary>
        public void Close(SqlConnection con)
        {
            // Create Command
            SqlCommand cmd = new SqlCommand();
            SqlDataReader rdr = null;

            try
            {
                cmd.Connection = con;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "POS.closeSession";
                cmd.Parameters.AddWithValue("@SessionID", this.SessionID);
                cmd.Parameters.AddWithValue("@ShopId", this.ShopID);
                cmd.Parameters.AddWithValue("@UserID", this.UserID);
                cmd.Parameters.AddWithValue("@DeviceID", this.DeviceID);

                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (con != null) con.Close();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Calls a procedure with no parameters and rethrows any failure.
        /// </summary>
        public static void CloseAllRedirectorSessions(SqlConnection con)
        {
            // Create Command
            SqlCommand cmd = new SqlCommand();
            SqlDataReader rdr = null;

            try
            {
                cmd.Connection = con;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "SERVER.CloseAllRedirectorSessions";

                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (con != null) con.Close();
                cmd.Dispose();
            }
        }

        #endregion Database access
    }
}
