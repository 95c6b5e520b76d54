using System;
using System.Xml;
using System.Web;

using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

using System.Runtime.Serialization.Formatters.Binary;

using System.Threading;

using System.Reflection;


namespace HID{
	public class HIDserver : IDisposable {
		enum STATE { DOWN=0, tsSTARTING=1, UP=2, tsSHUTDOWN=3, tsSHUTDOWNRQ=4,  ERR=99  }
		STATE state;
		bool FLAGrequestshutdown;
		System.Threading.Thread thread;
		public int ServerPort;
		TcpListener ClientListener;
		System.Guid guid;
		long globalconnectioncount;
		string SERVERNAME;
        public NLog.Logger logger = NLog.LogManager.GetLogger("HID");

		public List<HID.HIDserver.ClientConn> ClientConnList;
		public List<HID.HIDserver.DeviceProcessor> DeviceProcessorInstanceList;

		/// <summary>
		/// Static, so it is shared by every HIDserver instance. A Mutex can be re-entered by the
		/// thread that owns it, which lets DumpStatus call ClientConn.GetInfo while already holding
		/// it.
		/// </summary>
		static Mutex mux = new Mutex();



		public bool stateGLOABLREQUSTLOCK;
		public void GloablRequestlock( bool _stateGLOABLREQUSTLOCK ) {
			// The state is only written and logged when it actually changes.
			if(this.stateGLOABLREQUSTLOCK!=_stateGLOABLREQUSTLOCK) {
				this.stateGLOABLREQUSTLOCK = _stateGLOABLREQUSTLOCK;
				logger.Trace("HID server locking state switched to "+(this.stateGLOABLREQUSTLOCK?"ALL REQUESTS to this server REJECTED.":"REQUSTS to this server ACCEPTED.") );
			}
		}


		//constructor and instance handling

        public HIDserver(string _SERVERNAME, int _ServerPort) {
			state = STATE.DOWN;
			this.stateGLOABLREQUSTLOCK = false;
			this.globalconnectioncount = 0;

			this.SERVERNAME = _SERVERNAME;
			FLAGrequestshutdown=false;
			this.ServerPort = _ServerPort;
			guid = System.Guid.NewGuid();

			this.ClientConnList = new List<ClientConn>();
			this.DeviceProcessorInstanceList = new List<DeviceProcessor>();
		}


		/// <summary>
		/// Returns 0 when started or already UP, -1 while in a transitional or error state, -2 on
		/// start timeout, -3 when the thread ended without reaching UP, and -4 when the port cannot
		/// be bound.
		/// </summary>
		public int Start() {
			if(this.state==STATE.UP)   return(0);
			if(this.state!=STATE.DOWN) return(-1);
			state=STATE.tsSTARTING;

			//server is up (not yet TCP) -> powerup all devices
			int res=0;
			for(int j=0; j<this.DeviceProcessorInstanceList.Count; j++){
				res += this.DeviceProcessorInstanceList[j].Start();
			}
			// A device that fails to start does not stop the server start; the failure is only
			// logged.
			if(res!=0) { logger.Trace("   HIDserver: WARNING: there where errors starting the devices!"); }


			IPAddress serverip = System.Net.IPAddress.Any; // any protocoll here
			try {
				ClientListener = new TcpListener(serverip, ServerPort);
				ClientListener.Start();
			}
			catch( Exception /*err*/) {
				//shutdown with fail -> unit shutdown
				state=STATE.tsSHUTDOWN;
				for(int j=0; j<this.DeviceProcessorInstanceList.Count; j++){
					this.DeviceProcessorInstanceList[j].Stop(); //ignore result codes here
				}
				state=STATE.DOWN;
				return(-4);
			}


			FLAGrequestshutdown=false;
			thread = new System.Threading.Thread( new ThreadStart( this.ThreadProc ) );
			thread.Start();

			// 5000 ms in 250 ms steps gives up to 20 sleeps for ThreadProc to set the state to UP.
			int _timeout_ms=5000;
			int _timeout_singlestep_ms=250;
			while( _timeout_ms>0  &&  this.state==STATE.tsSTARTING) {
				logger.Trace("   ["+_timeout_ms+"] Waiting for thead to start...");
				System.Threading.Thread.Sleep(_timeout_singlestep_ms);
				_timeout_ms -= _timeout_singlestep_ms;
			}
			if(_timeout_ms<=0 && this.state==STATE.tsSTARTING) {
				logger.Trace("Thread did not start correct (TIMEOUT)...bailing out");
				thread.Abort();
				ClientListener.Stop();
				state=STATE.DOWN;
				return(-2);
			}
			if(this.state==HID.HIDserver.STATE.UP) return(0); //end-ok

			if(thread.IsAlive) { thread.Abort(); } // maybe aborted from startup -> make sure to clean this up
			ClientListener.Stop();
			this.state=HID.HIDserver.STATE.DOWN;
			return(-3); //end-fail
		}


		public int Shutdown() {
			if(this.state==STATE.DOWN) return(0);
			if(this.state!=STATE.UP) return(-1);
			this.state=STATE.tsSHUTDOWNRQ;

			// 5000 ms in 333 ms steps gives up to 16 sleeps, about 5.3 s, before the listener
			// thread is aborted.
			int _timeout_ms=5000;
			int _timeout_singlestep_ms=333;

			try {
				// The flag is set before the listener stops: Stop makes AcceptSocket throw, and
				// ThreadProc must see the flag when it loops back after the caught exception, or
				// it would call AcceptSocket again.
				FLAGrequestshutdown=true;
				ClientListener.Stop();

				//wait until listener terminated
				while( _timeout_ms>0  &&  thread.IsAlive) {
					logger.Trace("   HIDserver: [" + _timeout_ms + "ms] Waiting for explicit thread ...");
					System.Threading.Thread.Sleep(_timeout_singlestep_ms);
					_timeout_ms -= _timeout_singlestep_ms;
				}
				if(!(_timeout_ms>0)) { //did not exit in time: force
					logger.Trace("   HIDserver: Host thread seems to hang! Solution: restart program :]");
					logger.Trace("   HIDserver: aborting listener thread");
					thread.Abort();
				}

				//server exit done -> now stop all client threads and connections
				while( ClientConnList.Count>0 ) { // "while", because might be a list thing
					HIDserver.mux.WaitOne();
					// Count is checked again after taking mux because a client thread may have
					// removed itself since the loop condition was read.
					if(ClientConnList.Count==0) { HIDserver.mux.ReleaseMutex(); break; } // the client thread was faster
					HIDserver.ClientConn clientconn = ClientConnList[0];
					logger.Trace("SERVER "+clientconn.guid.ToString()+": socket disconnecting");
					try { clientconn.socket.Disconnect(false); } catch { } // if the client thread closed it already
					logger.Trace("SERVER "+clientconn.guid.ToString()+": socket close");
					// Closing the socket makes the client thread's receive fail, so that thread
					// leaves its loop and removes its own entry from ClientConnList.
					clientconn.socket.Close();
					HIDserver.mux.ReleaseMutex();
					
					// (should be this way) wait for the thread to exit by its own terms 
					_timeout_ms=3000;
					_timeout_singlestep_ms=200;
					while( _timeout_ms>0  &&  clientconn.thread.IsAlive) {
						logger.Trace("   Waiting ["+_timeout_ms+"ms] for thread "+clientconn.guid.ToString()+" to exit.");
						System.Threading.Thread.Sleep(_timeout_singlestep_ms);
						_timeout_ms -= _timeout_singlestep_ms;
					}
					if(_timeout_ms<=0) { //anyway it refuses to exit: kill it now and remove from the list if not exited yet
						HIDserver.mux.WaitOne();
							logger.Trace("   Thread did NOT EXIT in time: system is aborting this one now!");
							try { clientconn.thread.Abort(); } catch { } //if it should get its shit together at the very last millisecond
							try { this.ClientConnList.Remove(clientconn); } catch { }
						HIDserver.mux.ReleaseMutex();
					}
				}

				while(this.DeviceProcessorInstanceList.Count>0) {
					// Devices are stopped from the last registered to the first.
					HIDserver.DeviceProcessor deviceprocessor = this.DeviceProcessorInstanceList[ this.DeviceProcessorInstanceList.Count-1 ];
					deviceprocessor.Stop();
					this.DeviceProcessorInstanceList.Remove(deviceprocessor);
				}

				logger.Trace("HIDserver: shutdown done.");
				state=STATE.DOWN;
				return(0);
			}
			catch ( System.Exception err) {
				logger.Trace("HIDserver: Shutdown critical error: "+err.Message);
				// After ERR both Start and Shutdown return -1, because neither accepts a state
				// other than DOWN or UP.
				state=STATE.ERR;
				return(-2);
			}
		}


		//register device processor
		public int RegisterDeviceProcessorInstance(HID.HIDserver.DeviceProcessor dp) {
			//check 'REQUESTNAME'+'ID' in combination unique
			for(int j=0; j<this.DeviceProcessorInstanceList.Count; j++) {
				// REQUESTNAME and ID are upper-cased in the DeviceProcessor constructor, so this
				// uniqueness test ignores case.
				if(this.DeviceProcessorInstanceList[j].REQUESTNAME==dp.REQUESTNAME && this.DeviceProcessorInstanceList[j].ID==dp.ID)
					return(-1);
			}

			this.DeviceProcessorInstanceList.Add(dp);
			// The back-reference is set only on success, so a rejected duplicate keeps hs as it
			// was.
			dp.hs = this;
			return(0); //ok
		}




		//server processing

		public void ThreadProc(){
			logger.Trace("SERVER MAIN THREAD START");

			// Start polls for this state change to know the listener thread is running.
			state=STATE.UP;
			while ( FLAGrequestshutdown == false ) {
				try {
					HIDserver.ClientConn clientconn;
					Socket socket = ClientListener.AcceptSocket();
					logger.Trace("Connection accepted from:"+ socket.RemoteEndPoint );

					HIDserver.mux.WaitOne();
						clientconn = new HIDserver.ClientConn(socket);
						// Pre-increment, so the first connection gets 1.
						clientconn.connectioncount = ++this.globalconnectioncount;
						this.ClientConnList.Add( clientconn );
						// clientconn is declared inside the loop body, so each lambda captures its
						// own variable and each client thread gets its own connection. The list
						// entry, its thread field and the thread start all happen under mux, so
						// whoever takes mux next sees the thread already set.
						clientconn.thread = new System.Threading.Thread( new ThreadStart( () => this.ThreadProcClientRequest( ref clientconn) ) );
						clientconn.thread.Start();
					HIDserver.mux.ReleaseMutex();
				}
				catch ( System.Exception err )  {
					logger.Trace("EXCEPTION="+err.Message);
				}
			}

			logger.Trace("SERVER MAIN THREAD END");
		}


		public void ThreadProcClientRequest(ref HIDserver.ClientConn conn){
			logger.Trace("CLIENT REQest thread started");

			bool FLAGexit=false;
			while(!FLAGexit) {
				try {
					int res;
					HIDsys.HIDprotocol protoreq = new HIDsys.HIDprotocol();
					res = HIDsys.ProtoRecv( conn.socket, ref protoreq, 0);
					
					if(res==0){
						// process and send response
						conn.guid=protoreq.guid;
						string responsetext = this.ProcessRequest(protoreq.msgtext, ref conn);
						// The response repeats the request's seqnum and carries this server's
						// guid.
						HIDsys.HIDprotocol protoresp = new HIDsys.HIDprotocol(protoreq.seqnum, this.guid, responsetext );
						HIDsys.ProtoSend(conn.socket, ref protoresp);
					}
					else {
						// Any result from ProtoRecv other than 0 ends the connection loop.
						FLAGexit=true;
					}
				}
				catch( SocketException err ) {
					if(err.SocketErrorCode==SocketError.ConnectionReset  || 	err.SocketErrorCode==SocketError.ConnectionAborted) {
						logger.Trace("HID server: information: client closed connection.");
					}
					else {
						logger.Trace("HID server: connection error["+err.SocketErrorCode+"]: "+err.Message);
					}
					FLAGexit=true;
				}
			}
			// The socket may already be closed by Shutdown.
			try { conn.socket.Close(); } catch { } // if already done
			logger.Trace("CLIENT "+conn.guid.ToString()+" cleanup connection list");
			HIDserver.mux.WaitOne();
			this.ClientConnList.Remove(conn);
			HIDserver.mux.ReleaseMutex();
			logger.Trace("CLIENT "+conn.guid.ToString()+" REQest thread ended");
		}


		public string DumpStatus(){
			string ret = "HID server:"+this.SERVERNAME;
				ret+=System.Environment.NewLine;
			ret+="   Status=" + this.state;
				ret+=System.Environment.NewLine;
			IPHostEntry host;

			try {
				ret+="   Network";
				ret+=System.Environment.NewLine;
				string localIP="?";
				host = Dns.GetHostEntry(Dns.GetHostName());
				foreach (IPAddress ip in host.AddressList){
					// "InterNetwork" is the name of the IPv4 address family. When there are
					// several IPv4 addresses, the last one listed is shown.
					if(ip.AddressFamily.ToString() == "InterNetwork"){ localIP = ip.ToString(); }
				}
				ret+="      IP = "+localIP+":"+this.ServerPort;
					ret+=System.Environment.NewLine;
			}
			catch {
				ret+="      Error detecting network!";
					ret+=System.Environment.NewLine;
			}

			HIDserver.mux.WaitOne();
			ret+="   "+this.ClientConnList.Count+" Connections."+System.Environment.NewLine;

			foreach(HIDserver.ClientConn clientconn in this.ClientConnList){
				ret+="   "+clientconn.GetInfo();
					ret+=System.Environment.NewLine;
			}
				ret+=System.Environment.NewLine;

			ret+="   "+this.DeviceProcessorInstanceList.Count+" Devices."+System.Environment.NewLine;
			
			for(int i=0; i<this.DeviceProcessorInstanceList.Count; i++ ) {
				ret+="   "+String.Format("{0,6}",this.DeviceProcessorInstanceList[i].State());
				ret+="   "+String.Format("{0,-24}",this.DeviceProcessorInstanceList[i].REQUESTNAME+"|"+this.DeviceProcessorInstanceList[i].ID)+" "+this.DeviceProcessorInstanceList[i].Description;
				ret+="   "+(this.DeviceProcessorInstanceList[i].IsLocked()?"Locked for:"+this.DeviceProcessorInstanceList[i].LOCKINGguid.ToString():"");
					ret+=System.Environment.NewLine;
			}
				ret+=System.Environment.NewLine;
			HIDserver.mux.ReleaseMutex();

			return(ret);
		}



		//SERVER->DEVICEPROCESSOR request processing

		//device locking structure:
		//  1) all devices are asked for grant for processing,   only if all accept: run the process
		//  2) after the process storage all devices are unlocked again

		string ProcessRequest(string req, ref HIDserver.ClientConn conn) {
			string _RET;
			string RET = "<HID result='OK'/>"; // if request has nothing in it ;-)
			string ERROR_RET  = "<HID result='ERROR'>Malformed xml in request.</HID>";
			XmlDocument doc = new XmlDocument();

			try  { doc.LoadXml(req); }
			catch ( Exception err) {
				logger.Error(err);
				return(ERROR_RET);
			}

			string responsebuf="";

			XmlNode n;

			//test if this is a system command for the HIDserver
			n = doc.SelectSingleNode("//HID/PING"); if(n!=null) { responsebuf=Process_PING(ref n, ref conn); return(responsebuf); }
			n = doc.SelectSingleNode("//HID/SYSCMD"); if(n!=null) { responsebuf=Process_SYSCMD(ref n); return(responsebuf); }
			n = doc.SelectSingleNode("//HID/CMD"); if(n!=null) { responsebuf=Process_CMD(ref n); return(responsebuf); }

			//test if there is a device-command-request
			n = doc.SelectSingleNode("//HID/REQ");
			if(n==null)   { responsebuf="<HID result='ERROR'>Missing XPath '//HID/REQ'</HID>";  return(responsebuf); }
			int i, j;

			//collect all devices that have to react on the request
			List<HID.HIDserver.DeviceProcessor> deviceprocessorlist = new List<HIDserver.DeviceProcessor>();

			bool FLAGerrorsofar = false; // transporter of fail
			// If REQ has no element children, nothing is selected or locked and the result is an
			// OK RESULT with an empty body.
			for(i=0; i<n.ChildNodes.Count; i++){
				XmlNode n2 = n.ChildNodes[i];
				if(n2.NodeType!=XmlNodeType.Element) continue; // text and comments are no device requests
				string REQUESTNAME = n2.Name.ToUpper();
				string ID = "";
				XmlAttribute xa;
				xa = (XmlAttribute)n2.Attributes.GetNamedItem("ID");
				ID = (xa==null? "FIRST" : xa.Value.ToUpper());

				bool FLAGid_selection_ok=false;
				int using_device_counter=0;

				// Unless ID is ALL, the scan stops after the first match. A missing ID attribute
				// means FIRST. IDs and names are upper-cased on both sides, so matching ignores
				// case.
				for(j=0; j<this.DeviceProcessorInstanceList.Count && (!FLAGid_selection_ok || (FLAGid_selection_ok && ID=="ALL")); j++) {
					if(this.DeviceProcessorInstanceList[j].REQUESTNAME.ToUpper()==REQUESTNAME) {
						if(ID=="ALL")   { deviceprocessorlist.Add(this.DeviceProcessorInstanceList[j]);  ++using_device_counter; }
						else
						if(ID=="FIRST") {  deviceprocessorlist.Add(this.DeviceProcessorInstanceList[j]);  ++using_device_counter;  FLAGid_selection_ok=true; }
						else {
							if(this.DeviceProcessorInstanceList[j].ID == ID) {  deviceprocessorlist.Add(this.DeviceProcessorInstanceList[j]);  ++using_device_counter;  FLAGid_selection_ok=true;  }
						}
					}
				}

				// Every unmatched element is reported and nothing is locked yet, so returning here
				// leaves no device locked.
				if(using_device_counter==0) {
					FLAGerrorsofar=true;
					responsebuf +="<ERROR info='Device not found' device='"+REQUESTNAME+"' id='"+ID+"'/>";
				}
			}

			if(FLAGerrorsofar) {
				_RET="<HID><RESULT brief='ERROR' state='DEVICESELECTION'>"+responsebuf+"</RESULT></HID>";
				return(_RET);
			}


			//now all selected devices have to be asked for a grant how to be locked for this process:
			
			//check if all devices are free to occupy
			FLAGerrorsofar=false;
			responsebuf="";
			// Checking and locking happen under one monitor so two request threads cannot both see
			// a device as free and both lock it. A device named twice in one request is locked
			// twice, which is possible because every check runs before any Lock; the counter then
			// holds 2 and the later Unlock loops bring it back to 0.
			lock(this.DeviceProcessorInstanceList) {
			for(j=0; j<deviceprocessorlist.Count; j++){
				if(deviceprocessorlist[j].IsLocked()) {
					FLAGerrorsofar=true;
					responsebuf += "<LOCKED device='"+deviceprocessorlist[j].REQUESTNAME.ToUpper()+"' id='"+deviceprocessorlist[j].ID.ToUpper()+"'/>";
				}
			}
			if(FLAGerrorsofar) {
				_RET="<HID><RESULT brief='ERROR' state='LOCKING'>"+responsebuf+"</RESULT></HID>";
				return(_RET);
			}

			//collect all devices to lock, lock them for this thread guid and try if all allow

			for(j=0; j<deviceprocessorlist.Count; j++)	{
				deviceprocessorlist[j].Lock(ref conn);
			}
			}

			int returncode = 0;
			// First pass: ProcessRequest(true, ...) lets each selected device check the request
			// before any device runs it. The per-device codes are summed, and only a sum of zero
			// counts as success.
			for(i=0; i<n.ChildNodes.Count; i++){
				XmlNode n2 = n.ChildNodes[i];
				if(n2.NodeType!=XmlNodeType.Element) continue; // text and comments are no device requests
				string REQUESTNAME="";
				string ID="";
				REQUESTNAME = n2.Name.ToUpper();
				XmlAttribute xa;
				xa = (XmlAttribute)n2.Attributes.GetNamedItem("ID");
				ID = (xa==null? "FIRST" : xa.Value.ToUpper());

				bool FLAGid_selection_ok=false;
				int using_device_counter=0;
				
				// Only devices already in deviceprocessorlist are scanned here, not the full
				// instance list.
				for(j=0; j<deviceprocessorlist.Count && (!FLAGid_selection_ok || (FLAGid_selection_ok && ID=="ALL")); j++) {
					string RET1="";
					if(deviceprocessorlist[j].REQUESTNAME.ToUpper()==REQUESTNAME) {
						if(ID=="ALL")   { returncode+=deviceprocessorlist[j].ProcessRequest(true, n2, ref RET1);  ++using_device_counter; }
						else
						if(ID=="FIRST") {  returncode+=deviceprocessorlist[j].ProcessRequest(true, n2, ref RET1);  ++using_device_counter;  FLAGid_selection_ok=true; }
						else {
							if(deviceprocessorlist[j].ID == ID) {  returncode+=deviceprocessorlist[j].ProcessRequest(true, n2, ref RET1);  ++using_device_counter;  FLAGid_selection_ok=true;  }
						}

						//add all returning results to the complete ret xml. at worst is a possible error-tag handled by the sucessor function
						responsebuf = responsebuf + RET1;
					}
				}

				// An element that reached no device adds -1, so it cannot pass as success.
				if(using_device_counter==0) {
					returncode+=-1;
				}
			}


			// Every device locked above is unlocked before the error is returned.
			if(returncode!=0) {
				//unlock all devices which where accepted during this prepare process..and return the fail
				for(j=0; j<deviceprocessorlist.Count; j++)	{
					deviceprocessorlist[j].Unlock(ref conn);
				}
				_RET="<HID><RESULT brief='ERROR' state='PREPROCESSING'>"+responsebuf+"</RESULT></HID>";
				return(_RET);
			}


			//otherwise here all devices accept the request and have to process it

			returncode = 0;
			// Second pass: ProcessRequest(false, ...) runs the request, using the same selection
			// rules as the first pass.
			for(i=0; i<n.ChildNodes.Count; i++){
				XmlNode n2 = n.ChildNodes[i];
				if(n2.NodeType!=XmlNodeType.Element) continue; // text and comments are no device requests
				string REQUESTNAME="";
				string ID="";
				REQUESTNAME = n2.Name.ToUpper();		
				XmlAttribute xa;
				xa = (XmlAttribute)n2.Attributes.GetNamedItem("ID");
				ID = (xa==null? "FIRST" : xa.Value.ToUpper());

				bool FLAGid_selection_ok=false;
				int using_device_counter=0;

				for(j=0; j<deviceprocessorlist.Count && (!FLAGid_selection_ok || (FLAGid_selection_ok && ID=="ALL")); j++) {
					string RET1="";
					if(deviceprocessorlist[j].REQUESTNAME.ToUpper()==REQUESTNAME) {
						if(ID=="ALL")   { returncode+=deviceprocessorlist[j].ProcessRequest(false, n2, ref RET1);  ++using_device_counter; }
						else
						if(ID=="FIRST") {  returncode+=deviceprocessorlist[j].ProcessRequest(false, n2, ref RET1);  ++using_device_counter;  FLAGid_selection_ok=true; }
						else {
							if(deviceprocessorlist[j].ID == ID) {  returncode+=deviceprocessorlist[j].ProcessRequest(false, n2, ref RET1);  ++using_device_counter;  FLAGid_selection_ok=true;  }
						}

						//add all returning results to the complete ret xml. at worst is a possible error-tag handled by the sucessor function
						responsebuf = responsebuf + RET1;
					}
				}

				if(using_device_counter==0) {
					returncode+=-1;
				}
			}

			//here the process-request phase is done. if any of the devices raised an error this is returned back to the remote

			if(returncode!=0) {
				//unlock all devices which where accepted during this prepare process..and return the fail
				for(j=0; j<deviceprocessorlist.Count; j++)	{
					deviceprocessorlist[j].Unlock(ref conn);
				}
				_RET="<HID><RESULT brief='ERROR' state='PROCESSING'>"+responsebuf+"</RESULT></HID>";
				return(_RET);
			}


			for(j=0; j<deviceprocessorlist.Count; j++)	{
				deviceprocessorlist[j].Unlock(ref conn);
			}
			if(returncode==0)	{ _RET="<HID><RESULT brief='OK'>"+responsebuf+"</RESULT></HID>"; }
			else				{ _RET="<HID><RESULT brief='ERROR' state='UNLOCKING'>"+responsebuf+"</RESULT></HID>"; }  // may never happen


			return(_RET);
		}



		//procedures for system and cmd appliation processing

		string Process_PING(ref XmlNode n, ref HIDserver.ClientConn conn) {
			//got a ping from client...if there is a client name piggy backed..use this as descriptor string in logging functions
			XmlAttribute xa;
			xa = (XmlAttribute)n.Attributes.GetNamedItem("clientname");
			if(xa!=null) {
				conn.CLIENTNAME = xa.Value;
			}
			return( "<HID servername='"+this.SERVERNAME+"'/>" );
		}



		//query the applications device instance lists
		string Process_SYSCMD(ref XmlNode n) {
			string SYSCMD="";
			XmlAttribute xa;
			xa = (XmlAttribute)n.Attributes.GetNamedItem("cmd");
			if(xa!=null) {
				SYSCMD=xa.Value.ToUpper();
			}

			string ret;

			switch(SYSCMD) {

				case "GETDEVICEINSTANCELIST":
					ret="";
					ret+="<HID>"+System.Environment.NewLine;
					ret+="   <DEVICELIST>"+System.Environment.NewLine;
					for(int i=0; i<DeviceProcessorInstanceList.Count; i++) {
						ret+="      <DEVICE>"+System.Environment.NewLine;
						ret+="         <REQUESTNAME>"+this.DeviceProcessorInstanceList[i].REQUESTNAME+"</REQUESTNAME>"+System.Environment.NewLine;
						ret+="         <ID>"+this.DeviceProcessorInstanceList[i].ID+"</ID>"+System.Environment.NewLine;
						ret+="         <DESCRIPTION>"+this.DeviceProcessorInstanceList[i].Description+"</DESCRIPTION>"+System.Environment.NewLine;
						ret+="         <STATUS>"+this.DeviceProcessorInstanceList[i].State()+"</STATUS>"+System.Environment.NewLine;
						ret+="      </DEVICE>"+System.Environment.NewLine;
					}
					ret+="   </DEVICELIST>"+System.Environment.NewLine;
					ret+="   <DUMP>"+System.Environment.NewLine;

						string lastcoms = DumpStatus();
						// The dump text is passed through HIDsys.EncodeText before it is placed in
						// the XML.
						lastcoms = HIDsys.EncodeText( lastcoms );

					ret+="   "+lastcoms+System.Environment.NewLine;
					ret+="   </DUMP>"+System.Environment.NewLine;

					ret+="</HID>"+System.Environment.NewLine;
					return(ret);



				case "PINGDEVICE":
					//various checks: the DEVICES can be selected querywise. at the end a list of non-locked devices is collected
					//  there are several possibilities to select
					//	by REQUESTNAME:				<PINGDEVICE REQUESTNAME='<ALL|???>' />
					//	by ID					<PINGDEVICE ID='<ALL|???>' />  or <PINGDEVICE REQUESTNAME='???' ID='<???|ALL>' />

					//generate the filtered devicelist matching above selections
					ret="";
					ret+="<HID>"+System.Environment.NewLine;

					ret+="   <DEVICELIST>"+System.Environment.NewLine;
					string selectedIDstring = "";
					string selectedREQUESTNAMEstring="";
					xa = (XmlAttribute)n.Attributes.GetNamedItem("ID");
					if(xa!=null) { selectedIDstring=xa.Value.ToUpper();
						               selectedIDstring=selectedIDstring.Trim(); }
					xa = (XmlAttribute)n.Attributes.GetNamedItem("REQUESTNAME");
					if(xa!=null) { selectedREQUESTNAMEstring=xa.Value.ToUpper();
								   selectedREQUESTNAMEstring=selectedREQUESTNAMEstring.Trim(); }

					bool FLAGadd;
					for(int i=0; i<DeviceProcessorInstanceList.Count; i++) {
						FLAGadd=false;
						// An empty or missing attribute acts as a wildcard: with both empty every
						// device is listed. Values are trimmed and upper-cased to match the
						// upper-cased device fields.
						if(selectedREQUESTNAMEstring=="" && selectedIDstring=="")   { FLAGadd=true; }
						if(selectedREQUESTNAMEstring=="" && selectedIDstring==DeviceProcessorInstanceList[i].ID)   { FLAGadd=true; }
						if(selectedREQUESTNAMEstring==DeviceProcessorInstanceList[i].REQUESTNAME && selectedIDstring=="")   { FLAGadd=true; }
						if(selectedREQUESTNAMEstring==DeviceProcessorInstanceList[i].REQUESTNAME && selectedIDstring==DeviceProcessorInstanceList[i].ID)   { FLAGadd=true; }

						if (FLAGadd) {
							ret+="      <DEVICE>"+System.Environment.NewLine;
							ret+="         <REQUESTNAME>"+this.DeviceProcessorInstanceList[i].REQUESTNAME+"</REQUESTNAME>"+System.Environment.NewLine;
							ret+="         <ID>"+this.DeviceProcessorInstanceList[i].ID+"</ID>"+System.Environment.NewLine;
							ret+="         <DESCRIPTION>"+this.DeviceProcessorInstanceList[i].Description+"</DESCRIPTION>"+System.Environment.NewLine;
							ret+="      </DEVICE>"+System.Environment.NewLine;
						}

					}
					ret+="   </DEVICELIST>"+System.Environment.NewLine;

					ret+="</HID>"+System.Environment.NewLine;
					return(ret);



				default:
					ret="";
					ret+="<HID><SYSCMD_RESULT brief='ERROR'>Unknown system command'"+SYSCMD+"'.</SYSCMD_RESULT></HID>";
					return(ret);


			}
		}

		string Process_CMD(ref XmlNode n) {
			return( "<HID memo='cmd'/>" );
		}


		int Process_unknowncommand(XmlNode n, ref string resultxml){
			resultxml = "<ERROR message='["+n.Name+"] unknown command' />";
			return(-1); //end with errorcode
		}

		public void Dispose(){
			// Only stops the listener, and only if no shutdown was requested yet and a listener
			// exists. It does not wait for any thread.
			if( ! (FLAGrequestshutdown || (ClientListener==null)) ) {
				FLAGrequestshutdown = true;
				ClientListener.Stop();
			}
		}


		// ------------------------------------------------------------	//

		public abstract class DeviceProcessor {
			public DEVICESTATE state;

			public string REQUESTNAME;  // REQUESTNAME describes the consumer/request a devicprocessor is attending, as the <REQUESTNAME> = XMLdoc = /HID/REQ/<REQUESTNAME> tag
			public string ID;  // dev id 'A'..'Z' is between 65..90 ASCII
			public string Description;
            protected int LOCKINGS;
            public Guid LOCKINGguid;
			public HIDserver hs;

			// overwrite this one
			public abstract int ProcessRequest(bool FLAGprepocessing, XmlNode n, ref string resultXml);

            public DEVICESTATE State() { return state; }
			public void SetState(DEVICESTATE _state) {
				if(this.state!=_state) {
                    logger.Trace("HID device ["+REQUESTNAME+"/"+ID+"] stateswitch:"+state+">>"+_state+".");
					this.state=_state;
				}
			}

			/// <summary>
			/// PANIK and ERROR are negative so they sort below DOWN and UP.
			/// </summary>
			public enum DEVICESTATE { PANIK=-2, ERROR=-1, DOWN=0, UP=1 }

			public NLog.Logger logger = NLog.LogManager.GetLogger("HID");

			public DeviceProcessor(string _REQUESTNAME, string _ID) {
				this.REQUESTNAME = _REQUESTNAME.ToUpper();
				this.ID = _ID.ToUpper();
				this.LOCKINGS=0;
				this.LOCKINGguid = System.Guid.Empty;
				this.hs = null; //reference to the (unique) server control instance
				this.state = DEVICESTATE.DOWN;
			}

			/// <summary>
			/// LOCKINGS is a counter, not a flag: each Lock needs a matching Unlock before IsLocked
			/// returns false again. LOCKINGguid holds only the latest locker, and Unlock clears it.
			/// </summary>
			public void Lock(ref HID.HIDserver.ClientConn conn) { this.LOCKINGS++;
			                                                      this.LOCKINGguid = conn.guid; }
			public void Unlock(ref HID.HIDserver.ClientConn conn) { this.LOCKINGS--;
			                                                      this.LOCKINGguid = System.Guid.Empty; }
			public virtual bool IsLocked() { return(this.LOCKINGS==0? false : true); }


			/// <summary>
			/// False while the device is unregistered (hs is null) or while the server is in any
			/// state other than UP.
			/// </summary>
			protected bool IsServerAlive() { if(this.hs==null || this.hs.state!=HIDserver.STATE.UP) return(false); return(true); }

			public virtual int Start() { SetState(DEVICESTATE.UP); return(0); }
			public virtual int Stop() { SetState(DEVICESTATE.DOWN);  return(0); }

	        public class TimeoutInfo {
				public TIMEOUTTYPE type;
				public int ms;
				public int processing_ms_left;
				public int processing_ms_step;

				public TimeoutInfo() { type = TIMEOUTTYPE.NOTIMEOUT; ms=0; processing_ms_left=0; processing_ms_step=0; }
				/// <summary>
				/// processing_ms_left stays 0 until Start, so a HARD or SOFT timeout counts as
				/// expired before Start is called.
				/// </summary>
				public TimeoutInfo(TIMEOUTTYPE _type, int _ms) { type=_type; ms=_ms; } // don't forget to call the Start()
				public void Start(int _processing_ms_step) { processing_ms_left = ms;   processing_ms_step = _processing_ms_step; }
				/// <summary>
				/// Example: ms=1000 and step=250 expire after 4 ticks.
				/// </summary>
				public void Tick() { processing_ms_left = processing_ms_left - processing_ms_step; }
				/// <summary>
				/// A HARDTIMEOUT cannot be extended; any other type restarts from the full ms.
				/// </summary>
				public void Restart() { if(type!=TIMEOUTTYPE.HARDTIMEOUT) { this.processing_ms_left = this.ms; } }
				/// <summary>
				/// NOTIMEOUT never expires; the others expire once the remaining time reaches 0 or
				/// less.
				/// </summary>
				public bool IsExpired() { if(type==TIMEOUTTYPE.NOTIMEOUT || processing_ms_left>0)   return(false);   return(true); }
				/// <summary>
				/// Whole seconds, truncated: 1999 ms gives "1".
				/// </summary>
				public string TimeLeft() { return( (processing_ms_left/1000).ToString() ); }
			}

		} // DeviceProcessor






		// ------------------------------------------------------------	//

		public class ClientConn {
			public Socket socket;
			public System.Guid guid;  //guid generated in the client
			public string CLIENTNAME; // client name passed on connect (just for logging to the server so we can match the connection with the guid)
			public long connectioncount;
			public Thread thread; // clientconnection instance thread
			public ClientConn(Socket _socket) {
				this.socket=_socket;
				this.guid=System.Guid.Empty; // server knows nothing yet
				this.CLIENTNAME="";
				//this.thread ... set up at construction time within a lock of the list
			}

			public string GetInfo() {
				HIDserver.mux.WaitOne();
					// Padded to at least four digits: 7 gives "0007", 12345 stays "12345".
					string ret = "["+String.Format("{0:0000}",this.connectioncount)+"] ";
					ret+=this.guid.ToString()+" ";
					// RemoteEndPoint throws once the socket is closed, so a placeholder is shown
					// instead.
					try {ret+=this.socket.RemoteEndPoint.ToString()+" ";}
					catch {ret+="??socketendpoint??";}
					ret+="'"+this.CLIENTNAME+"'"; //can't be any kind of error at this point
				HIDserver.mux.ReleaseMutex();
				return(ret);
			}
		}
	}

    /// <summary>
    /// HARD, SOFT and UNDEFINED are aliases. UNDEFINED equals NOTIMEOUT, which is 0, the default
    /// value of the enum.
    /// </summary>
    public enum TIMEOUTTYPE { NOTIMEOUT, HARDTIMEOUT, SOFTTIMEOUT, HARD = HARDTIMEOUT, SOFT = SOFTTIMEOUT, UNDEFINED = NOTIMEOUT }; // SOFTTIMOUT=RESTART ON SUCESSFULL COMMUNICATION
}
//HIDserver
