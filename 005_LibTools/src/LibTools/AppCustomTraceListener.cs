using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Security.Permissions;

namespace LibTools {
    /// <summary>
    /// Class permettant d'écrire dans des fichiers de trace la date du jour
    /// </summary>
    [HostProtection(SecurityAction.LinkDemand, Synchronization = true)]
    public class AppCustomTraceListener: TextWriterTraceListener {
        /// <param name="stream"></param>
        /// <param name="name"></param>
        public AppCustomTraceListener(Stream stream, String name) : base(stream, name) { }

        /// <param name="stream"></param>
        public AppCustomTraceListener(Stream stream) : base(stream) { }


        /// <param name="fileName"></param>
        /// <param name="name"></param>
        public AppCustomTraceListener(String fileName, String name) : base(fileName, name) { }

        /// <param name="fileName"></param>
        public AppCustomTraceListener(String fileName) : base(fileName) { }



        /// <param name="writer"></param>
        /// <param name="name"></param>
        public AppCustomTraceListener(TextWriter writer, String name) : base(writer, name) { }

        /// <param name="writer"></param>
        public AppCustomTraceListener(TextWriter writer) : base(writer) { }

        /// <summary>
        /// Ecrit le message en ajoutant dans l'entête la date et l'heure
        /// </summary>
        /// <param name="message"></param>
        public override void Write(String message) {
            // Only Write and WriteLine with a string are overridden here; the other Write and
            // WriteLine overloads in TraceListener either route through these two or bypass the
            // prefix, so each call through this method gets its own timestamp, even if it
            // continues a line.
            base.Write(this.getPreambleMessage() + message);
        }

        /// <summary>
        /// Ecrit le message puis passe à la ligne en ajoutant dans l'entête la date et l'heure
        /// </summary>
        /// <param name="message"></param>
        public override void WriteLine(String message) {
            // The timestamp goes before the message, so a WriteLine after a Write puts a second
            // timestamp in the middle of that output line.
            base.WriteLine(this.getPreambleMessage() + message);
        }

        /// <summary>
        /// Retourne le message a inclure pour tous les debugs ecrits dans le fichier
        /// </summary>
        /// <returns></returns>
        private String getPreambleMessage() {
            // DateTime.Now.ToString() follows the current culture and local time zone, so the
            // prefix format and clock change with the machine settings and are not sortable across
            // cultures.
            StringBuilder _preambule = new StringBuilder();
            _preambule.Append(DateTime.Now.ToString());
            _preambule.Append(": ");

            return _preambule.ToString();
        }

    }

}
