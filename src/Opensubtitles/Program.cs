/*
 * Works as a Windows shell context-menu tool for finding subtitles. Started with no arguments, it
 * clears and rebuilds its menu entries: a "Search subtitles" parent with an "All languages" child
 * and one child per language, each set to rerun this program with "run" and a language code.
 * Chosen from the menu, it hashes the first selected file, reads the file's size, and opens an
 * opensubtitles.org search URL built from the language, size and hash. Started with "/uninstall",
 * it clears the saved entries. Static fields hold the language codes, flag paths and menu objects
 * that both paths share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Diagnostics;
using WindowsShellMenu;

namespace Opensubtitles
{
    /// <summary>
    /// Every member is static, so the menu objects and the last computed hash and size live for the
    /// whole process.
    /// </summary>
    class Program
    {

        /// <summary>
        /// Size in bytes of the first selected file, put in the search URL next to the hash.
        /// </summary>
        public static long moviesize;
        /// <summary>
        /// Sixteen lowercase hex digits from ToHexadecimal, most significant byte first.
        /// </summary>
        public static string moviehash;

        /// <summary>
        /// Picks one of three paths: "run" (a menu click), "/uninstall", or no arguments (install).
        /// Any other argument list does nothing.
        /// </summary>
        static void Main(string[] args)
        {
            // The license and application name are set before anything touches the shell menu API,
            // here and again in AddThisApplicationItemsToShellMenu.
            ShellMenu.LicenseOwner = "Sample Owner";
            ShellMenu.LicenseKey = "YOUR-LICENSE-KEY";
            ShellMenu.ApplicationName = "Opensubtitles";

            // Menu commands are built from ["run", code], so in this branch Arguments[1] is either
            // "all" or one of the language code fields below.
            if (ShellMenu.StartupCommand.IsIncludingArgument("run"))
            {

                try
                {
                    // The hash and the size below both come from the first selected file alone.
                    moviehash = ToHexadecimal(ComputeMovieHash(ShellMenu.StartupCommand.FilesAddresses[0]));
                    // This reads the file's length again, though ComputeMovieHash also starts its
                    // sum from that same length.
                    moviesize = new FileInfo(ShellMenu.StartupCommand.FilesAddresses[0]).Length;

                    // With English, a 1,000,000-byte file and hash 0102030405060708, the URL
                    // becomes
                    // .../sublanguageid-eng/moviebytesize-1000000/moviehash-0102030405060708/searcher/v1.
                    // Process.Start hands the URL to the shell, which opens it in the default
                    // browser.
                    Process.Start("http://www.opensubtitles.org/en/search/sublanguageid-" + ShellMenu.StartupCommand.Arguments[1] +
                            "/moviebytesize-" + moviesize +
                            "/moviehash-" + moviehash + "/searcher/v1");
                }
                catch (Exception)
                {
                    // Any failure lands here: no selected file, a missing language argument, a
                    // file that can't be opened, or a failed launch. The user sees only this
                    // generic message.
                    System.Windows.Forms.MessageBox.Show("A problem occurred during movie identification. Please try again!");
                }

                

            }
            else
            {
                // Only "/uninstall" is acted on. Any other non-empty argument list falls through,
                // and the program exits without changing the menu.
                if (args.Length > 0)
                {



                    if (args[0] == "/uninstall")
                    {


                        // Clears the saved entries and writes the empty set, then starts the
                        // helper so the shell picks up the change. The return keeps control from
                        // reaching the install branch.
                        allMenuItems = ShellMenu.AllMenuItems;

                        allMenuItems.Clear();

                        allMenuItems.SaveChanges();

                        Process.Start(System.Windows.Forms.Application.StartupPath + "\\shellmenu.exe");



                        return;
                    }


                }
                // A bare launch with no arguments is treated as install and rebuilds every menu
                // entry from scratch.
                if (args.Length == 0)
                {
                    AddThisApplicationItemsToShellMenu();
                }
            }


        }

        /// <summary>
        /// Finds a public static field of Program by name and returns its value as text, for
        /// example "nld" gives "dut". If the name matches no public static field, GetField returns
        /// null and the next line throws NullReferenceException.
        /// </summary>
        public static string getReflection(string field)
        {

            var fieldRef = typeof(Program).GetField(field);
            return fieldRef.GetValue(null).ToString();

        }
        /// <summary>
        /// The menu collection is fetched here when the type initializes, and fetched again before
        /// each clear or rebuild.
        /// </summary>
        public static ShellMenuItems allMenuItems = ShellMenu.AllMenuItems;
        /// <summary>
        /// Parent item that every language entry is nested under, set when the menu is rebuilt.
        /// </summary>
        public static ShellMenuItem menuLookForSubtitles = null;
        /// <summary>
        /// Declared and set to null here, but nothing in this file assigns it.
        /// </summary>
        public static ShellMenuItem menuPreferences = null;

        //exteções 
        //-----------
        public static string menuItemExtensions = "3g2,3gp,3gp2,3gpp,60d,ajp,asf,asx,avchd,avi,bik,bix,box,cam,dat,divx,dmf,dv,dvr-ms,evo,flc,fli,flic,flv,flx,gvi,gvp,h264,m1v,m2p,m2ts,m2v,m4e,m4v,mjp,mjpeg,mjpg,mkv,moov,mov,movhd,movie,movx,mp4,mpe,mpeg,mpg,mpv,mpv2,mxf,nsv,nut,ogg,ogm,omf,ps,qt,ram,rm,rmvb,swf,ts,vfw,vid,video,viv,vivo,vob,vro,wm,wmv,wmx,wrap,wvx,wx,x264,xvid";
        //languages
        //-----------
        public static string ara = "ara";
        /// <summary>
        /// Each language has two fields: the code sent as the second "run" argument and into the
        /// URL, and the path to its flag GIF. A few codes differ from the field name, for example
        /// nld holds "dut" and deu holds "ger". Only the value is used.
        /// </summary>
        public static string ara_path = System.Windows.Forms.Application.StartupPath + @"/flags/arabic.gif";
        public static string bos = "bos";
        public static string bos_path = System.Windows.Forms.Application.StartupPath + @"/flags/bosnian.gif";
        public static string bul = "bul";
        public static string bul_path = System.Windows.Forms.Application.StartupPath + @"/flags/bulgarian.gif";
        public static string hrv = "hrv";
        public static string hrv_path = System.Windows.Forms.Application.StartupPath + @"/flags/croatian.gif";
        public static string cze = "cze";
        public static string cze_path = System.Windows.Forms.Application.StartupPath + @"/flags/czech.gif";
        public static string dan = "dan";
        public static string dan_path = System.Windows.Forms.Application.StartupPath + @"/flags/danish.gif";
        public static string nld = "dut";
        public static string nld_path = System.Windows.Forms.Application.StartupPath + @"/flags/dutch.gif";
        public static string eng = "eng";
        public static string eng_path = System.Windows.Forms.Application.StartupPath + @"/flags/english.gif";
        public static string est = "est";
        public static string est_path = System.Windows.Forms.Application.StartupPath + @"/flags/estonian.gif";
        public static string fsi = "per";
        public static string fsi_path = System.Windows.Forms.Application.StartupPath + @"/flags/farsi.gif";
        public static string fin = "fin";
        public static string fin_path = System.Windows.Forms.Application.StartupPath + @"/flags/finnish.gif";
        public static string fra = "fre";
        public static string fra_path = System.Windows.Forms.Application.StartupPath + @"/flags/french.gif";
        public static string deu = "ger";
        public static string deu_path = System.Windows.Forms.Application.StartupPath + @"/flags/deutsch.gif";
        public static string grc = "ell";
        public static string grc_path = System.Windows.Forms.Application.StartupPath + @"/flags/greek.gif";
        public static string isr = "heb";
        public static string isr_path = System.Windows.Forms.Application.StartupPath + @"/flags/hebrew.gif";
        public static string hun = "hun";
        public static string hun_path = System.Windows.Forms.Application.StartupPath + @"/flags/hungarian.gif";
        public static string ind = "ind";
        public static string ind_path = System.Windows.Forms.Application.StartupPath + @"/flags/indonesian.gif";
        public static string ita = "ita";
        public static string ita_path = System.Windows.Forms.Application.StartupPath + @"/flags/italian.gif";
        public static string nor = "nor";
        public static string nor_path = System.Windows.Forms.Application.StartupPath + @"/flags/norwegian.gif";
        public static string pol = "pol";
        public static string pol_path = System.Windows.Forms.Application.StartupPath + @"/flags/polish.gif";
        public static string por = "por";
        public static string por_path = System.Windows.Forms.Application.StartupPath + @"/flags/portuguese.gif";
        public static string bra = "pob";
        public static string bra_path = System.Windows.Forms.Application.StartupPath + @"/flags/Portuguese-br.gif";
        public static string rum = "rum";
        public static string rum_path = System.Windows.Forms.Application.StartupPath + @"/flags/romanian.gif";
        public static string rus = "rus";
        public static string rus_path = System.Windows.Forms.Application.StartupPath + @"/flags/russian.gif";
        public static string zaf = "scc";
        public static string zaf_path = System.Windows.Forms.Application.StartupPath + @"/flags/serbian.gif";
        public static string slk = "slo";
        public static string slk_path = System.Windows.Forms.Application.StartupPath + @"/flags/slovak.gif";
        public static string slv = "slv";
        public static string slv_path = System.Windows.Forms.Application.StartupPath + @"/flags/slovenian.gif";
        public static string spa = "spa";
        public static string spa_path = System.Windows.Forms.Application.StartupPath + @"/flags/spanish.gif";
        public static string swe = "swe";
        public static string swe_path = System.Windows.Forms.Application.StartupPath + @"/flags/swedish.gif";
        public static string tur = "tur";
        public static string tur_path = System.Windows.Forms.Application.StartupPath + @"/flags/turkish.gif";


        /// <summary>
        /// Clears and saves the menu, then starts shellmenu.exe. Next it re-fetches the collection,
        /// adds the entries in display order, saves again and restarts the helper.
        /// </summary>
        public static void AddThisApplicationItemsToShellMenu()
        {
            ShellMenu.LicenseOwner = "Sample Owner";
            ShellMenu.LicenseKey = "YOUR-LICENSE-KEY";
            ShellMenu.ApplicationName = "Opensubtitles";
            // The collection is fetched again because the field initializer ran before the license
            // was set in this call.
            allMenuItems = ShellMenu.AllMenuItems;

            allMenuItems.Clear();

            allMenuItems.SaveChanges();

            Process.Start(System.Windows.Forms.Application.StartupPath + "\\shellmenu.exe");

            // The collection is fetched again after the clear has been saved, and the new items
            // are added to this fresh object.
            allMenuItems = ShellMenu.AllMenuItems;

            allMenuItems.AddSeparator();
            // The top-level item gets a null command and carries the extension list. Its children
            // pass null in that position and pass this item as their parent instead.
            menuLookForSubtitles = allMenuItems.Add("Search subtitles", null, ShellMenuItemIcon.CubeRainbow, menuItemExtensions);


            // Reused for every entry. It always holds exactly two items: "run" first, then the
            // language code at index 1.
            List<string> argument1 = new List<string>();

            argument1.Add("run");
            argument1.Add("all");


            allMenuItems.Add("All languages", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.MarkQuestionGray, null, menuLookForSubtitles);

            // RemoveAt(1) followed by Add swaps only the language code. For example, ["run","all"]
            // becomes ["run","ara"].
            argument1.RemoveAt(1);
            argument1.Add(ara);
            // Image.FromFile throws if the flag GIF is missing. The rebuild then stops before
            // SaveChanges, so the menu is left empty from the earlier clear.
            allMenuItems.Add("Arabic", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(ara_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(bos);
            allMenuItems.Add("Bosnian", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(bos_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(bul);
            allMenuItems.Add("Bulgarian", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(bul_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(hrv);
            allMenuItems.Add("Croatian", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(hrv_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(cze);
            allMenuItems.Add("Czech", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(cze_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(dan);
            allMenuItems.Add("Danish", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(dan_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(nld);
            allMenuItems.Add("Dutch", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(nld_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(eng);
            allMenuItems.Add("English", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(eng_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(est);
            allMenuItems.Add("Estonian", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(est_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(fsi);
            allMenuItems.Add("Farsi", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(fsi_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(fin);
            allMenuItems.Add("Finnish", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(fin_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(fra);
            allMenuItems.Add("French", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(fra_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(deu);
            allMenuItems.Add("German", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(deu_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(grc);
            allMenuItems.Add("Greek", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(grc_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(isr);
            allMenuItems.Add("Hebrew", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(isr_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(hun);
            allMenuItems.Add("Hungarian", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(hun_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(ind);
            allMenuItems.Add("Indonesian", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(ind_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(ita);
            allMenuItems.Add("Italian", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(ita_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(nor);
            allMenuItems.Add("Norwegian", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(nor_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(pol);
            allMenuItems.Add("Polish", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(pol_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(por);
            allMenuItems.Add("Portuguese", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(por_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(bra);
            allMenuItems.Add("Portuguese-br", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(bra_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(rum);
            allMenuItems.Add("Romanian", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(rum_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(rus);
            allMenuItems.Add("Russian", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(rus_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(zaf);
            allMenuItems.Add("Serbian", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(zaf_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(slk);
            allMenuItems.Add("Slovak", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(slk_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(slv);
            allMenuItems.Add("Slovenian", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(slv_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(spa);
            allMenuItems.Add("Spanish", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(spa_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(swe);
            allMenuItems.Add("Swedish", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(swe_path)), null, menuLookForSubtitles);

            argument1.RemoveAt(1);
            argument1.Add(tur);
            allMenuItems.Add("Turkish", ShellMenuItemCommand.ToRunThisProgram(argument1), ShellMenuItemIcon.FromImage(System.Drawing.Image.FromFile(tur_path)), null, menuLookForSubtitles);



            // A closing separator matches the one added before the parent item.
            allMenuItems.AddSeparator();

            // Nothing added since the second fetch is persisted until this call. After it,
            // shellmenu.exe is started again.
            allMenuItems.SaveChanges();

            Process.Start(System.Windows.Forms.Application.StartupPath + "\\shellmenu.exe");

        }



        /// <summary>
        /// Joins the items with no separator.
        /// </summary>
        static string ArrayToString(System.Collections.IEnumerable _arrayToConvert)
        {


            // Calls ToString on every item and appends the results with nothing between them. An
            // empty sequence gives "", and a null item throws.
            StringBuilder strb = new StringBuilder();
            foreach (var item in _arrayToConvert)
                strb.Append(item.ToString());

            return strb.ToString();
        }



        /// <summary>
        /// The using block disposes the file stream even when hashing throws. The inner overload
        /// also closes the stream itself.
        /// </summary>
        static byte[] ComputeMovieHash(string filename)
        {
            byte[] result;
            using (Stream input = File.OpenRead(filename))
            {
                result = ComputeMovieHash(input);
            }
            return result;
        }


        /// <summary>
        /// Starts with the stream length, then adds each 8-byte little-endian word from the first
        /// 64 KiB and from the last 64 KiB. The sum is a long, so in the default unchecked context
        /// it wraps around instead of failing.
        /// </summary>
        static byte[] ComputeMovieHash(Stream input)
        {

            // Seeding with the length means files of different sizes with identical edges still
            // produce different sums.
            long lhash, streamsize;
            streamsize = input.Length;
            lhash = streamsize;

            long i = 0;
            // The buffer holds one 64-bit word. Each read fills it, and BitConverter turns it into
            // a long.
            byte[] buffer = new byte[sizeof(long)];
            // Stops after 65536 / 8 = 8192 words or at end of stream, whichever comes first.
            while (i < 65536 / sizeof(long) && (input.Read(buffer, 0, sizeof(long)) > 0))
            {
                i++;
                lhash += BitConverter.ToInt64(buffer, 0);
            }

            // Seeks to 64 KiB before the end. For a 100,000-byte file this is position 34,464, so
            // the two passes overlap. For a file under 64 KiB, Max clamps the position to 0 and
            // the whole file is summed twice.
            input.Position = Math.Max(0, streamsize - 65536);
            i = 0;
            while (i < 65536 / sizeof(long) && (input.Read(buffer, 0, sizeof(long)) > 0))
            {
                i++;
                lhash += BitConverter.ToInt64(buffer, 0);
            }
            // Closes the stream passed in, so the caller cannot read from it afterwards.
            input.Close();
            byte[] result = BitConverter.GetBytes(lhash);
            // BitConverter.GetBytes returns bytes in machine order, which is least significant
            // first on little-endian hardware. Reversing puts the most significant byte first, so
            // 0x0102030405060708 prints as "0102030405060708".
            Array.Reverse(result);
            return result;
        }

        /// <summary>
        /// Writes each byte as two lowercase hex digits, so the 8-byte hash becomes a 16-character
        /// string.
        /// </summary>
        static string ToHexadecimal(byte[] bytes)
        {

            StringBuilder hexBuilder = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                // "x2" pads to two digits, so byte 10 becomes "0a" rather than "a", which keeps
                // every byte at a fixed width.
                hexBuilder.Append(bytes[i].ToString("x2"));
            }

            return hexBuilder.ToString();

        }



    }
}
