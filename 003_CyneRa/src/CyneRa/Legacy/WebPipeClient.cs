/*
 * Sends HTTP requests through an external helper process over Windows named pipes. StartServer
 * runs as a coroutine: it launches the helper build chosen by the installed .NET Framework
 * version, connects to the shared request pipe and relaunches whenever that connection drops.
 * SendHttpWebRequest registers a NativeWebRequest and starts a thread. That thread writes one line
 * to the request pipe, reads the reply from a pipe named after the request id and marks the
 * request done. Failures only raise needReset. ResetPipe collects diagnostics, fails pending
 * requests, closes the request pipe and kills the helpers, which makes StartServer start a new
 * one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

namespace CyneRa.Legacy
{
    public class WebPipeClient
    {
        /// <summary>
        /// Raised from worker threads through RequestPipeReset; ResetPipe itself does not clear it.
        /// </summary>
        public bool needReset;
        public StreamWriter pipeWriter;

        /// <summary>
        /// Shared request pipe "ME-WebPipe-Requests". Every request is written to it as one line
        /// through pipeWriter.
        /// </summary>
        public NamedPipeClientStream clientRequests;

        /// <summary>
        /// Serializes writes to pipeWriter across request threads. It is held only while one line
        /// is formatted and written.
        /// </summary>
        [NonSerialized] public Mutex writerSending = new();
        /// <summary>
        /// Last issued id. It is incremented under httpWebRequestAccessMutex, so ids are unique for
        /// the session; each id also names that request's reply pipe.
        /// </summary>
        static int                    lastId = 0;

        static Dictionary<string, NativeWebRequest> nativeWebRequests = new();

        static                         Mutex                        httpWebRequestAccessMutex = new();
        /// <summary>
        /// Requests not yet removed by CloseHttpWebRequest, keyed by id. ResetPipe reports all of
        /// them and fails the pending ones.
        /// </summary>
        static Dictionary<int, NativeWebRequest> httpWebRequests   = new();

        /// <summary>
        /// Helper started by the latest StartServer pass; ResetPipe reads its exit code and stderr.
        /// </summary>
        Process myProcess                            = null;
        string  deviceInfo                           = "";
        public void SetDeviceInfo( string deviceInfo ) {
            this.deviceInfo = deviceInfo;
        }

        /// <summary>
        /// timeout is in seconds (the worker multiplies it by 1000). The returned request is filled
        /// in later by the worker thread, so callers poll isDone before reading bytes or error,
        /// then call CloseHttpWebRequest.
        /// </summary>
        public NativeWebRequest SendHttpWebRequest( string url, Dictionary<string, string> postHeaders, byte[] postData, int timeout = 20, string method = "POST" ) {
            // Out-of-range timeouts are only logged; the request still goes out with that value.
            if( timeout <= 0 || timeout > 2000000000 ) {
                Debug.LogError( "Sending web request with timeout of " + timeout );
            }

            // The id increment and the dictionary insert happen together under this mutex, so two
            // callers cannot get the same id.
            httpWebRequestAccessMutex.WaitOne();
            NativeWebRequest request = new NativeWebRequest();

            request.id       = ++lastId;
            request.url      = url;
            request.postData = postData;

            httpWebRequests.Add( request.id, request );
            // One thread per request at lowered priority. It blocks through the connection wait,
            // the write and the reply.
            new Thread( () => SendWebProcessorRequest( request, url, postHeaders, postData, timeout, method ) ) { Priority = System.Threading.ThreadPriority.BelowNormal }.Start();
            httpWebRequestAccessMutex.ReleaseMutex();
            return request;
        }

        public bool IsWebPipeConnected() {
            return clientRequests != null && clientRequests.IsConnected && pipeWriter != null;
        }

        /// <summary>
        /// Runs on the worker thread. Waits for the request pipe, writes the request line, then
        /// connects to the per-request reply pipe and reads one reply line into the request.
        /// </summary>
        public void SendWebProcessorRequest( NativeWebRequest request, string url, Dictionary<string, string> headers, byte[] postdata, int timeout, string method ) {
            // Counted in milliseconds. Each 30 ms sleep subtracts 30, so the loop polls about
            // 6,667 times before giving up.
            int waitsRemaining = 200000;

            //Wait up to 200 secs to secure a connection to the webpipe
            while( !IsWebPipeConnected() ) {
                Thread.Sleep( 30 );
                if( (waitsRemaining -= 30) <= 0 ) {
                    request.isDone = true;
                    request.error  = "Webpipe not connected";
                    RequestPipeReset();
                    return;
                }
            }

            //Only allow one thread to use the named pipes at a time
            if( !writerSending.WaitOne( 2000 ) ) {
                request.isDone = true;
                request.error  = "Webpipe timed out";
                RequestPipeReset();
                return;
            }

            //Convert postdata to string
            string postDataString = "";
            if( postdata != null && postdata.Length > 0 ) {
                postDataString = Convert.ToBase64String( postdata );
            }

            //Convert headers into string
            string headersStr = "";
            // Values are escaped but keys are not: {"A":"x y","B":"1"} gives "A=x%20y&B=1".
            if( headers != null && headers.Count > 0 ) {
                bool writingHeaders = false;
                foreach( KeyValuePair<string, string> kvp in headers ) {
                    if( !writingHeaders ) {
                        writingHeaders = true;
                    } else {
                        headersStr += '&';
                    }

                    headersStr += kvp.Key + '=' + Uri.EscapeDataString( kvp.Value );
                }
            }

            // A space would split the space-separated request line, so a URL containing one is
            // passed whole through UnityWebRequest.EscapeURL.
            if( url.Contains( " " ) ) {
                Debug.LogError( "Un-escaped spaces got to webpipe in url \"" + url + "\". Please fix this upstream." );
                url = UnityWebRequest.EscapeURL( url );
            }

            // Fields are separated by spaces: id, url, timeout in seconds, headers, base64 body,
            // method. With no headers and no body, the timeout is followed by three spaces and
            // then the method.
            string sendStr = request.id + " " + url + " " + timeout + " " + headersStr + " " + postDataString + " " + method;

            try {
                // If ResetPipe has cleared pipeWriter in the meantime, nothing is written and the
                // thread still goes on to wait for a reply.
                if( pipeWriter != null ) {
                    pipeWriter.WriteLine( sendStr );
                    pipeWriter.Flush();
                }
            } catch( Exception ) {
                // Released before returning so other request threads are not left blocked on it.
                writerSending.ReleaseMutex();
                RequestPipeReset();
                return;
            }
            
            //Allow another request to use the named pipes
            writerSending.ReleaseMutex();

            Stopwatch myWatch = Stopwatch.StartNew();
            //Wait for the webpipe to send something back
            NamedPipeClientStream responseStream = new NamedPipeClientStream( "ME-WebPipe-" + request.id ); //connect to responses

            // Retries Connect until the total elapsed time passes timeout seconds, sleeping 30 ms
            // after each failed attempt.
            while( !responseStream.IsConnected && myWatch.ElapsedMilliseconds < timeout * 1000 ) {
                try {
                    responseStream.Connect( timeout * 1000 );
                } catch( Exception ) {
                    Thread.Sleep( 30 );
                }
            }

            if( !responseStream.IsConnected && myWatch.ElapsedMilliseconds >= timeout * 1000 ) {
                responseStream.Close();
                RequestPipeReset();
                return;
            }

            if( responseStream != null && responseStream.IsConnected ) {
                //Read the response
                while( IsWebPipeConnected() && responseStream.IsConnected && !request.isDone && myWatch.ElapsedMilliseconds < timeout * 1000 ) {
                    try {
                        byte[] bytes = null;

                        string strMessage = "";
                        StreamReader sr   = new StreamReader( responseStream );
                        if( sr != null && responseStream.IsConnected ) {
                            string line = sr.ReadLine();
                            strMessage = line;
                            if( line != null && !string.IsNullOrEmpty( strMessage ) ) {
                                string[] parts = strMessage.Split( ' ' );
                                // The reply line must be "id result content" with exactly three
                                // space-separated parts. Any other shape counts as a pipe failure
                                // and requests a reset.
                                if( parts.Length == 3 ) {
                                    string id = parts[0];

                                    string result  = parts[1];
                                    string content = parts[2];

                                    if( result == "OK" ) {
                                        HashSet<char> whiteSpace = new HashSet<char>() { ' ', '\t', '\n', '\r' };

                                        //Pad base64 if padding is missing (needed to make UnityEngine.Convert.FromBase64String work throws an error otherwise
                                        int count = content.Count( c => !whiteSpace.Contains( c ) );
                                        // Whitespace is excluded from the count. For example, 10
                                        // significant characters leave 10 % 4 = 2, so two '=' are
                                        // appended to reach 12.
                                        if( count % 4 != 0 ) {
                                            content = content + new string( '=', 4 - count % 4 );
                                        }

                                        bytes                     = Convert.FromBase64String( content );
                                        request.bytes             = bytes;
                                        request.downloadedBytes   = (uint)( bytes?.Length ?? 0 );
                                    } else {
                                        // Error text arrives with underscores where spaces were,
                                        // because spaces separate the reply's fields.
                                        request.error = content.Replace( '_', ' ' );
                                    }

                                    request.isDone = true;
                                    break;
                                } else {
                                    request.error  = "Webpipe fail";
                                    request.isDone = true;
                                    RequestPipeReset();
                                    break;
                                }
                            }
                        }

                        // Closing the reader also closes the response stream it wraps.
                        if( sr != null ) {
                            sr.Close();
                            sr = null;
                        }
                    } catch( Exception ) {
                        RequestPipeReset();
                        break;
                    }

                    Thread.Sleep( 30 );
                }

                //Cancel
                if( request != null && !request.isDone ) {
                    request.error  = "timed out " + myWatch.ElapsedMilliseconds;
                    request.isDone = true;
                }

                responseStream.Close();
            }
        }

        /// <summary>
        /// Only raises the flag; the actual teardown is done by ResetPipe.
        /// </summary>
        public void RequestPipeReset() {
            needReset = true;
        }

        /// <summary>
        /// Builds a crash report in logPath from the helper's exit code and stderr, the current
        /// stack, the tail of the player log and the tracked requests. It then tears down the pipe
        /// and helpers and sends the report. Each diagnostic section is wrapped separately, so one
        /// failure only drops that section.
        /// </summary>
        public void ResetPipe() {
            string logPath = "";
            
            //Send the log, and kill the pipe
            try {
                // Throws if myProcess is null or was never started; the exception is caught and
                // logged.
                if (myProcess.HasExited == false) {
                    myProcess.Kill ();
                }
            }
            catch (Exception e) {
                Debug.LogError( e.ToString() );
            }
            
            //if the webpipe died, send the error logs
            try {
                // ExitCode and stderr can only be read once the process has exited; otherwise the
                // exception is logged and this section is left out.
                logPath +=
                    "\n\n\nHere's what I got from the dying process:\n\nError code is: " + myProcess.ExitCode +"\n\nstderr:\n" + myProcess.StandardError.ReadToEnd ();
            }
            catch (Exception e) {
                Debug.LogError( e.ToString() );
            }
            
            try {
                logPath += "\n\nHere's the stacktrace that got me here:";
                StackTrace strace = new StackTrace ();
                for (int frameIndex = 0; frameIndex < strace.FrameCount; frameIndex++) {
                    logPath +=
                        ("\n" + 
                         strace.GetFrame (frameIndex).GetFileName () + ":" +
                         strace.GetFrame (frameIndex).GetFileLineNumber () + "  " + strace.GetFrame (frameIndex).GetMethod ());
                    
                }
            }
            catch (Exception e) {
                Debug.LogError( e.ToString() );
            }

            try
            {
                // The player log is copied to a ".crash" file stamped with the current ticks, and
                // the copy is what gets read.
                string applicationLog = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), @"..\LocalLow\CyneRa\CyneRa 3D\Player.log");
                string applicationLogBackup = applicationLog + "." + DateTime.Now.Ticks + ".crash";

                if (File.Exists(applicationLogBackup))
                {
                    File.Delete(applicationLogBackup);
                }

                File.Copy(applicationLog, applicationLogBackup, true);

                using (StreamReader sr = File.OpenText(applicationLogBackup))
                {
                    string contents = sr.ReadToEnd();

                    // Keeps only the last 100,000 characters; a 250,000-character log keeps
                    // characters from index 150,000 onward.
                    if (contents.Length > 100000)
                    {
                        contents = contents.Substring(contents.Length - 100000);
                    }

                    logPath += ("\n\n\n\nAnd here's the entire app log. Golly, what fun:\n" + contents);
                }
            }
            catch (Exception e) {
                Debug.LogError( e );
            }

            // Lists every tracked request, including finished ones that were never closed.
            logPath += ("\n\nAt time of death, there were " + httpWebRequests.Count + " requests active:\n");
            foreach( int id in httpWebRequests.Keys ) {
                logPath += "\t" + httpWebRequests[id] + "\n";
            }

            // Clearing these makes IsWebPipeConnected false, which ends StartServer's wait loop
            // and triggers a relaunch.
            pipeWriter = null;
            if( clientRequests != null ) {
                clientRequests.Close();
                clientRequests = null;
            }

            //Mark everything still pending as done - we failed
            foreach( KeyValuePair<int, NativeWebRequest> kvp in httpWebRequests ) {
                if( kvp.Value.isDone ) {
                    continue;
                }
                kvp.Value.error  = "Killed";
                kvp.Value.isDone = true;
            }

            // Kills helpers under every name StartServer can launch, not just myProcess.
            foreach( Process oldProcess in Process.GetProcessesByName("CyneRaWebPipe") ) {
                oldProcess.Kill();
            }

            foreach( Process oldProcess in Process.GetProcessesByName("CyneRaWebPipe3.5") ) {
                oldProcess.Kill();
            }
            
            foreach( Process oldProcess in Process.GetProcessesByName("CyneRaWebPipe4.5") ) {
                oldProcess.Kill();
            }
            
            foreach( Process oldProcess in Process.GetProcessesByName("CyneRaWebPipe4.8") ) {
                oldProcess.Kill();
            }

            foreach( Process oldProcess in Process.GetProcessesByName("CyneRaWebPipe4.8.1") ) {
                oldProcess.Kill();
            }

            //Log out the webpipe's state when it died
            SendWebPipeErrorLog( logPath );
        }

        /// <summary>
        /// Coroutine that never finishes. Each pass kills old helpers, launches one, tries to
        /// connect, then polls once a second until the connection drops and starts over.
        /// </summary>
        public IEnumerator StartServer() {
            string multiplatformPath = Application.dataPath + System.IO.Path.DirectorySeparatorChar + ".." + System.IO.Path.DirectorySeparatorChar +
                                       ".." + System.IO.Path.DirectorySeparatorChar + "Webpipeconfig.txt";
            string  pathWeAccutallyUse = Application.persistentDataPath + System.IO.Path.DirectorySeparatorChar + "Webpipeconfig.txt";
            
            // The persistent copy is always deleted. It is replaced only if a config exists two
            // folders above the data path.
            if( System.IO.File.Exists( pathWeAccutallyUse ) ) {
                System.IO.File.Delete( pathWeAccutallyUse );
            }
            if( System.IO.File.Exists( multiplatformPath ) ) {
                System.IO.File.Copy( multiplatformPath, pathWeAccutallyUse );
            }

            while( true ) {
                Debug.Log( "PIPE: StartServer. Kill old pipes" );
                foreach( Process oldProcess in Process.GetProcessesByName("CyneRaWebPipe") ) {
                    oldProcess.Kill();
                }

                foreach( Process oldProcess in Process.GetProcessesByName("CyneRaWebPipe3.5") ) {
                    oldProcess.Kill();
                }
                
                foreach( Process oldProcess in Process.GetProcessesByName("CyneRaWebPipe4.5") ) {
                    oldProcess.Kill();
                }
                
                foreach( Process oldProcess in Process.GetProcessesByName("CyneRaWebPipe4.8") ) {
                    oldProcess.Kill();
                }

                foreach( Process oldProcess in Process.GetProcessesByName("CyneRaWebPipe4.8.1") ) {
                    oldProcess.Kill();
                }

                try {
                    myProcess = new Process();
                    myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                    myProcess.StartInfo.CreateNoWindow = true;

                    // If the key is missing, version is null and the 3.5 build is chosen.
                    RegistryKey fullDotnetVersion =
                        Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full");
                    var version = fullDotnetVersion?.GetValue("Version");
                    string exeName = "CyneRaWebPipe";
                    
                    // Uses culture-aware string comparison. "4.8.09037" or later picks the 4.8.1
                    // build, other values from "4.8" up pick the 4.8 build, and any lower value
                    // that is present picks the 4.5 build.
                    if (version?.ToString().CompareTo("4.8.09037") >= 0)
                    {
                        exeName += "4.8.1.exe";
                    }
                    else
                    if (version?.ToString().CompareTo("4.8") >= 0)
                    {
                        exeName += "4.8.exe";
                    } else if (version != null) {
                        exeName += "4.5.exe";
                    }
                    else {
                        exeName += "3.5.exe";
                    }

                    Debug.Log("Webpipe version is: " + exeName);
                
                    myProcess.StartInfo.FileName = Application.dataPath + "/StreamingAssets/" + exeName;
                
                    myProcess.StartInfo.UseShellExecute = false;
                    // Stderr is redirected so ResetPipe can read it after a crash.
                    myProcess.StartInfo.RedirectStandardError = true;
                    myProcess.Start();
                }
                catch( Exception e ) {
                    // Launch failures are only logged; the connection loop still runs and reaches
                    // a restart after five attempts.
                    Debug.Log( e );
                }

                int connectionAttempts = 0;
                
                while( !IsWebPipeConnected() ) {
                    ++connectionAttempts;
                    try {
                        if( clientRequests == null ) {
                            Debug.Log( "Creating ME-WebPipe Client" );
                            clientRequests = new NamedPipeClientStream( "ME-WebPipe-Requests" ); //connect to requests
                        }

                        if( !clientRequests.IsConnected ) {
                            // Blocks the coroutine's thread for up to one second per attempt.
                            clientRequests.Connect( 1000 );
                            Debug.Log( "ME-WebPipe connected" );
                        }
                    } catch( Exception exception ) {
                        Debug.Log( exception.Message );
                    }

                    if( pipeWriter == null && clientRequests != null && clientRequests.IsConnected ) {
                        pipeWriter = new StreamWriter( clientRequests );
                    }

                    // After the fifth failed attempt the loop breaks, so the outer loop kills and
                    // relaunches the helper.
                    if( !IsWebPipeConnected() ) {
                        if( connectionAttempts < 5 ) {
                            Debug.Log( "ME-WebPipe connection failed, retrying in 1s" );
                        } else {
                            Debug.Log( "ME-WebPipe connection failed 5 times... attempting to restart server" );
                            break;
                        }

                        yield return new WaitForSeconds( 1 );
                    }
                }

                while( IsWebPipeConnected() ) {
                    yield return new WaitForSeconds( 1 );
                }
            }
        }

        /// <summary>
        /// Does nothing when isImageMaker is set or the helper's log file is absent. Otherwise it
        /// emails the log with dataToAppend attached as base64, then copies the log to a ".sent"
        /// file.
        /// </summary>
        public void SendWebPipeErrorLog( string dataToAppend ) {
            if( SocialManager.Instance.isImageMaker ) {
                return;
            }

            string logPath = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ), @"..\LocalLow\CyneRa\CyneRa 3D\Webpipelog.txt" );
            if( File.Exists( logPath ) ) {
                FileInfo info = new FileInfo( logPath );
                // Files over 1,000,000 bytes are not attached; a short notice is emailed instead.
                if( info.Length > 1000000 ) { //don't send > 1mb.
                    SocialManager.Instance.EmailCrashReport( deviceInfo, "Webpipe log file was greater than 1 megabyte - skipping upload", false, null, true );
                } else {
                    FileStream stream = info.OpenRead();
                    byte[]     bytes  = new byte[info.Length];
                    stream.Read( bytes, 0, bytes.Length );
                    stream.Close();

                    int appendStart = bytes.Length;
                    // dataToAppend is encoded as ASCII, so any non-ASCII character becomes '?'.
                    Array.Resize( ref bytes, bytes.Length + System.Text.Encoding.ASCII.GetByteCount( dataToAppend ) );
                    System.Text.Encoding.ASCII.GetBytes( dataToAppend ).CopyTo( bytes, appendStart );

                    string base64CrashfileLog = Convert.ToBase64String( bytes );
                    SocialManager.Instance.EmailCrashReport( deviceInfo, base64CrashfileLog, true, null, true );
                }

                if( File.Exists( logPath + ".sent" ) ) {
                    File.Delete( logPath + ".sent" );
                }

                // The new ".sent" copy replaces any earlier one, and the original log stays in
                // place.
                File.Copy( logPath, logPath + ".sent" );
            }
        }

        /// <summary>
        /// Until this is called, the entry stays in httpWebRequests and appears in every ResetPipe
        /// report.
        /// </summary>
        public void CloseHttpWebRequest( NativeWebRequest request ) {
            httpWebRequests.Remove( request.id );
        }

        /// <summary>
        /// Kills the launched helper and any process with the base helper name, ignoring failures.
        /// </summary>
        public void Close() {
            if( myProcess != null ) {
                try {
                    myProcess.Kill();
                } catch {
                }
            }

            foreach( Process oldProcess in Process.GetProcessesByName("CyneRaWebPipe") ) {
                try {
                    oldProcess.Kill();
                } catch {
                }
            }
        }
    }
}
