/*
 * Controls the device clock by running the timedatectl tool and parsing what it reports, and reads
 * or rewrites the timesyncd configuration file that names the NTP servers. The type initializer
 * fills a static table once, mapping each listed DeviceTimeZone member to its zone path, and
 * builds a reverse table from it that turns the path timedatectl reports back into a member. The
 * query methods each run the tool with no arguments and pass its output to TimeDateCtlParser,
 * while the setters pass set-timezone, set-ntp or set-time arguments. A nonzero exit code becomes
 * a logged ExternalProcessException, except that SetTime tolerates that failure from its NTP check
 * and goes on to set the clock. The NTP server methods work on the file directly and return an
 * empty string or false when the file is absent.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

using SV2.Types;


namespace Utilities.Device
{
	/// -----------------------------------------------------------------------------
	/// Project	 : Utilities
	/// Class	 : Utilities.Device.DeviceTime
	/// 
	/// -----------------------------------------------------------------------------
	/// <summary>
	///   Retrieves and sets the SV2 Device's time to the OS.  
	/// </summary>
	/// -----------------------------------------------------------------------------
	public static class DeviceTime
    {
		/// <summary>
		/// Location of the NTP service configuration file.
		/// </summary>
		public const string NTPServerFilePath = "/etc/systemd/timesyncd.conf";
		/// <summary>
		/// Executable name passed to DeviceHelper.ExecuteProcess; run with no arguments, the tool
		/// prints the status report that TimeDateCtlParser reads.
		/// </summary>
		private const string TimeDateControlToolName = "timedatectl";
		/// <summary>
		/// The trailing space is needed because the zone path is appended directly, so Europe/Paris
		/// yields the argument string "set-timezone Europe/Paris".
		/// </summary>
		private const string SetTimeZoneCommand = "set-timezone ";
		/// <summary>
		/// The trailing space separates the sub-command from the appended Boolean text, so a true
		/// state yields "set-ntp True".
		/// </summary>
		private const string SetNtpEnabledCommand = "set-ntp ";
		/// <summary>
		/// A single logger is shared by all the static methods and is named after this class,
		/// because the declaring type of the executing method is used.
		/// </summary>
		private static readonly Log4netExt Log = new Log4netExt(log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType));

		/// <summary>
		/// Forward table from enum member to the zone path given to timedatectl set-timezone;
		/// ChangeTimeZone treats a missing key as an invalid enum value.
		/// </summary>
		private static Dictionary<DeviceTimeZone, string> subpathByTimeZone = new Dictionary<DeviceTimeZone, string>();
		/// <summary>
		/// Reverse table from the path text reported by timedatectl back to an enum member;
		/// RetrieveTimeZone looks the reported name up here, and a name that is absent falls back
		/// to UnknownLocation.
		/// </summary>
		private static Dictionary<string, DeviceTimeZone> timeZoneBySubpath = new Dictionary<string, DeviceTimeZone>();

		/// <summary>
		/// Runs once before the first use of any member, so both tables are complete before any
		/// method reads them; nothing else writes to either table afterwards.
		/// </summary>
		static DeviceTime()
		{
			// UnknownLocation is given an entry, so ChangeTimeZone finds "n/a" for it and runs the
			// tool with that text instead of taking its enum-check branch, and the reverse table
			// maps "n/a" back to UnknownLocation.
			subpathByTimeZone[DeviceTimeZone.UnknownLocation] = "n/a";
			subpathByTimeZone[DeviceTimeZone.AfricaAbidjan] = "Africa/Abidjan";
			subpathByTimeZone[DeviceTimeZone.AfricaAccra] = "Africa/Accra";
			subpathByTimeZone[DeviceTimeZone.AfricaAddis_Ababa] = "Africa/Addis_Ababa";
			subpathByTimeZone[DeviceTimeZone.AfricaAlgiers] = "Africa/Algiers";
			subpathByTimeZone[DeviceTimeZone.AfricaAsmara] = "Africa/Asmara";
			subpathByTimeZone[DeviceTimeZone.AfricaBamako] = "Africa/Bamako";
			subpathByTimeZone[DeviceTimeZone.AfricaBangui] = "Africa/Bangui";
			subpathByTimeZone[DeviceTimeZone.AfricaBanjul] = "Africa/Banjul";
			subpathByTimeZone[DeviceTimeZone.AfricaBissau] = "Africa/Bissau";
			subpathByTimeZone[DeviceTimeZone.AfricaBlantyre] = "Africa/Blantyre";
			subpathByTimeZone[DeviceTimeZone.AfricaBrazzaville] = "Africa/Brazzaville";
			subpathByTimeZone[DeviceTimeZone.AfricaBujumbura] = "Africa/Bujumbura";
			subpathByTimeZone[DeviceTimeZone.AfricaCairo] = "Africa/Cairo";
			subpathByTimeZone[DeviceTimeZone.AfricaCasablanca] = "Africa/Casablanca";
			subpathByTimeZone[DeviceTimeZone.AfricaCeuta] = "Africa/Ceuta";
			subpathByTimeZone[DeviceTimeZone.AfricaConakry] = "Africa/Conakry";
			subpathByTimeZone[DeviceTimeZone.AfricaDakar] = "Africa/Dakar";
			subpathByTimeZone[DeviceTimeZone.AfricaDar_es_Salaam] = "Africa/Dar_es_Salaam";
			subpathByTimeZone[DeviceTimeZone.AfricaDjibouti] = "Africa/Djibouti";
			subpathByTimeZone[DeviceTimeZone.AfricaDouala] = "Africa/Douala";
			subpathByTimeZone[DeviceTimeZone.AfricaEl_Aaiun] = "Africa/El_Aaiun";
			subpathByTimeZone[DeviceTimeZone.AfricaFreetown] = "Africa/Freetown";
			subpathByTimeZone[DeviceTimeZone.AfricaGaborone] = "Africa/Gaborone";
			subpathByTimeZone[DeviceTimeZone.AfricaHarare] = "Africa/Harare";
			subpathByTimeZone[DeviceTimeZone.AfricaJohannesburg] = "Africa/Johannesburg";
			subpathByTimeZone[DeviceTimeZone.AfricaJuba] = "Africa/Juba";
			subpathByTimeZone[DeviceTimeZone.AfricaKampala] = "Africa/Kampala";
			subpathByTimeZone[DeviceTimeZone.AfricaKhartoum] = "Africa/Khartoum";
			subpathByTimeZone[DeviceTimeZone.AfricaKigali] = "Africa/Kigali";
			subpathByTimeZone[DeviceTimeZone.AfricaKinshasa] = "Africa/Kinshasa";
			subpathByTimeZone[DeviceTimeZone.AfricaLagos] = "Africa/Lagos";
			subpathByTimeZone[DeviceTimeZone.AfricaLibreville] = "Africa/Libreville";
			subpathByTimeZone[DeviceTimeZone.AfricaLome] = "Africa/Lome";
			subpathByTimeZone[DeviceTimeZone.AfricaLuanda] = "Africa/Luanda";
			subpathByTimeZone[DeviceTimeZone.AfricaLubumbashi] = "Africa/Lubumbashi";
			subpathByTimeZone[DeviceTimeZone.AfricaLusaka] = "Africa/Lusaka";
			subpathByTimeZone[DeviceTimeZone.AfricaMalabo] = "Africa/Malabo";
			subpathByTimeZone[DeviceTimeZone.AfricaMaputo] = "Africa/Maputo";
			subpathByTimeZone[DeviceTimeZone.AfricaMaseru] = "Africa/Maseru";
			subpathByTimeZone[DeviceTimeZone.AfricaMbabane] = "Africa/Mbabane";
			subpathByTimeZone[DeviceTimeZone.AfricaMogadishu] = "Africa/Mogadishu";
			subpathByTimeZone[DeviceTimeZone.AfricaMonrovia] = "Africa/Monrovia";
			subpathByTimeZone[DeviceTimeZone.AfricaNairobi] = "Africa/Nairobi";
			subpathByTimeZone[DeviceTimeZone.AfricaNdjamena] = "Africa/Ndjamena";
			subpathByTimeZone[DeviceTimeZone.AfricaNiamey] = "Africa/Niamey";
			subpathByTimeZone[DeviceTimeZone.AfricaNouakchott] = "Africa/Nouakchott";
			subpathByTimeZone[DeviceTimeZone.AfricaOuagadougou] = "Africa/Ouagadougou";
			// Member names use an underscore where the zone path has a hyphen, as here and in the
			// Blanc-Sablon, Port-au-Prince and Ust-Nera entries; only the string value reaches the
			// tool, so the path text must match the operating system's zone name exactly.
			subpathByTimeZone[DeviceTimeZone.AfricaPorto_Novo] = "Africa/Porto-Novo";
			subpathByTimeZone[DeviceTimeZone.AfricaSao_Tome] = "Africa/Sao_Tome";
			subpathByTimeZone[DeviceTimeZone.AfricaTripoli] = "Africa/Tripoli";
			subpathByTimeZone[DeviceTimeZone.AfricaTunis] = "Africa/Tunis";
			subpathByTimeZone[DeviceTimeZone.AfricaWindhoek] = "Africa/Windhoek";
			// This member carries a Pacific prefix but maps to an America/ path; the string value,
			// not the member name, is what set-timezone receives and what the reverse lookup
			// matches, so renaming members does not change behaviour.
			subpathByTimeZone[DeviceTimeZone.PacificAdak] = "America/Adak";
			subpathByTimeZone[DeviceTimeZone.PacificAnchorage] = "America/Anchorage";
			subpathByTimeZone[DeviceTimeZone.AmericaAnguilla] = "America/Anguilla";
			subpathByTimeZone[DeviceTimeZone.AmericaAntigua] = "America/Antigua";
			subpathByTimeZone[DeviceTimeZone.AmericaAraguaina] = "America/Araguaina";
			// Some paths have three segments; the whole string after the region is one key, so
			// "America/Argentina/Cordoba" must be reported in full to map back to its member.
			subpathByTimeZone[DeviceTimeZone.AmericaArgentinaBuenos_Aires] = "America/Argentina/Buenos_Aires";
			subpathByTimeZone[DeviceTimeZone.AmericaArgentinaCatamarca] = "America/Argentina/Catamarca";
			subpathByTimeZone[DeviceTimeZone.AmericaArgentinaCordoba] = "America/Argentina/Cordoba";
			subpathByTimeZone[DeviceTimeZone.AmericaArgentinaJujuy] = "America/Argentina/Jujuy";
			subpathByTimeZone[DeviceTimeZone.AmericaArgentinaLa_Rioja] = "America/Argentina/La_Rioja";
			subpathByTimeZone[DeviceTimeZone.AmericaArgentinaMendoza] = "America/Argentina/Mendoza";
			subpathByTimeZone[DeviceTimeZone.AmericaArgentinaRio_Gallegos] = "America/Argentina/Rio_Gallegos";
			subpathByTimeZone[DeviceTimeZone.AmericaArgentinaSalta] = "America/Argentina/Salta";
			subpathByTimeZone[DeviceTimeZone.AmericaArgentinaSan_Juan] = "America/Argentina/San_Juan";
			subpathByTimeZone[DeviceTimeZone.AmericaArgentinaSan_Luis] = "America/Argentina/San_Luis";
			subpathByTimeZone[DeviceTimeZone.AmericaArgentinaTucuman] = "America/Argentina/Tucuman";
			subpathByTimeZone[DeviceTimeZone.AmericaArgentinaUshuaia] = "America/Argentina/Ushuaia";
			subpathByTimeZone[DeviceTimeZone.AmericaAruba] = "America/Aruba";
			subpathByTimeZone[DeviceTimeZone.AmericaAsuncion] = "America/Asuncion";
			subpathByTimeZone[DeviceTimeZone.AmericaAtikokan] = "America/Atikokan";
			subpathByTimeZone[DeviceTimeZone.AmericaBahia] = "America/Bahia";
			subpathByTimeZone[DeviceTimeZone.AmericaBahia_Banderas] = "America/Bahia_Banderas";
			subpathByTimeZone[DeviceTimeZone.AmericaBarbados] = "America/Barbados";
			subpathByTimeZone[DeviceTimeZone.AmericaBelem] = "America/Belem";
			subpathByTimeZone[DeviceTimeZone.AmericaBelize] = "America/Belize";
			subpathByTimeZone[DeviceTimeZone.AmericaBlanc_Sablon] = "America/Blanc-Sablon";
			subpathByTimeZone[DeviceTimeZone.AmericaBoa_Vista] = "America/Boa_Vista";
			subpathByTimeZone[DeviceTimeZone.AmericaBogota] = "America/Bogota";
			subpathByTimeZone[DeviceTimeZone.AmericaBoise] = "America/Boise";
			subpathByTimeZone[DeviceTimeZone.AmericaCambridge_Bay] = "America/Cambridge_Bay";
			subpathByTimeZone[DeviceTimeZone.AmericaCampo_Grande] = "America/Campo_Grande";
			subpathByTimeZone[DeviceTimeZone.AmericaCancun] = "America/Cancun";
			subpathByTimeZone[DeviceTimeZone.AmericaCaracas] = "America/Caracas";
			subpathByTimeZone[DeviceTimeZone.AmericaCayenne] = "America/Cayenne";
			subpathByTimeZone[DeviceTimeZone.AmericaCayman] = "America/Cayman";
			subpathByTimeZone[DeviceTimeZone.AmericaChicago] = "America/Chicago";
			subpathByTimeZone[DeviceTimeZone.AmericaChihuahua] = "America/Chihuahua";
			subpathByTimeZone[DeviceTimeZone.AmericaCosta_Rica] = "America/Costa_Rica";
			subpathByTimeZone[DeviceTimeZone.AmericaCreston] = "America/Creston";
			subpathByTimeZone[DeviceTimeZone.AmericaCuiaba] = "America/Cuiaba";
			subpathByTimeZone[DeviceTimeZone.AmericaCuracao] = "America/Curacao";
			subpathByTimeZone[DeviceTimeZone.AmericaDanmarkshavn] = "America/Danmarkshavn";
			subpathByTimeZone[DeviceTimeZone.AmericaDawson] = "America/Dawson";
			subpathByTimeZone[DeviceTimeZone.AmericaDawson_Creek] = "America/Dawson_Creek";
			subpathByTimeZone[DeviceTimeZone.AmericaDenver] = "America/Denver";
			subpathByTimeZone[DeviceTimeZone.AmericaDetroit] = "America/Detroit";
			subpathByTimeZone[DeviceTimeZone.AmericaDominica] = "America/Dominica";
			subpathByTimeZone[DeviceTimeZone.AmericaEdmonton] = "America/Edmonton";
			subpathByTimeZone[DeviceTimeZone.AmericaEirunepe] = "America/Eirunepe";
			subpathByTimeZone[DeviceTimeZone.AmericaEl_Salvador] = "America/El_Salvador";
			subpathByTimeZone[DeviceTimeZone.AmericaFort_Nelson] = "America/Fort_Nelson";
			subpathByTimeZone[DeviceTimeZone.AmericaFortaleza] = "America/Fortaleza";
			subpathByTimeZone[DeviceTimeZone.AmericaGlace_Bay] = "America/Glace_Bay";
			subpathByTimeZone[DeviceTimeZone.AmericaGodthab] = "America/Godthab";
			subpathByTimeZone[DeviceTimeZone.AmericaGoose_Bay] = "America/Goose_Bay";
			subpathByTimeZone[DeviceTimeZone.AmericaGrand_Turk] = "America/Grand_Turk";
			subpathByTimeZone[DeviceTimeZone.AmericaGrenada] = "America/Grenada";
			subpathByTimeZone[DeviceTimeZone.AmericaGuadeloupe] = "America/Guadeloupe";
			subpathByTimeZone[DeviceTimeZone.AmericaGuatemala] = "America/Guatemala";
			subpathByTimeZone[DeviceTimeZone.AmericaGuayaquil] = "America/Guayaquil";
			subpathByTimeZone[DeviceTimeZone.AmericaGuyana] = "America/Guyana";
			subpathByTimeZone[DeviceTimeZone.AmericaHalifax] = "America/Halifax";
			subpathByTimeZone[DeviceTimeZone.AmericaHavana] = "America/Havana";
			subpathByTimeZone[DeviceTimeZone.AmericaHermosillo] = "America/Hermosillo";
			subpathByTimeZone[DeviceTimeZone.AmericaIndianaIndianapolis] = "America/Indiana/Indianapolis";
			subpathByTimeZone[DeviceTimeZone.AmericaIndianaKnox] = "America/Indiana/Knox";
			subpathByTimeZone[DeviceTimeZone.AmericaIndianaMarengo] = "America/Indiana/Marengo";
			subpathByTimeZone[DeviceTimeZone.AmericaIndianaPetersburg] = "America/Indiana/Petersburg";
			subpathByTimeZone[DeviceTimeZone.AmericaIndianaTell_City] = "America/Indiana/Tell_City";
			subpathByTimeZone[DeviceTimeZone.AmericaIndianaVevay] = "America/Indiana/Vevay";
			subpathByTimeZone[DeviceTimeZone.AmericaIndianaVincennes] = "America/Indiana/Vincennes";
			subpathByTimeZone[DeviceTimeZone.AmericaIndianaWinamac] = "America/Indiana/Winamac";
			subpathByTimeZone[DeviceTimeZone.AmericaInuvik] = "America/Inuvik";
			subpathByTimeZone[DeviceTimeZone.AmericaIqaluit] = "America/Iqaluit";
			subpathByTimeZone[DeviceTimeZone.AmericaJamaica] = "America/Jamaica";
			// Another Pacific-named member with an America/ path; RetrieveTimeZone returns this
			// member when the tool reports "America/Juneau".
			subpathByTimeZone[DeviceTimeZone.PacificJuneau] = "America/Juneau";
			subpathByTimeZone[DeviceTimeZone.AmericaKentuckyLouisville] = "America/Kentucky/Louisville";
			subpathByTimeZone[DeviceTimeZone.AmericaKentuckyMonticello] = "America/Kentucky/Monticello";
			subpathByTimeZone[DeviceTimeZone.AmericaKralendijk] = "America/Kralendijk";
			subpathByTimeZone[DeviceTimeZone.AmericaLa_Paz] = "America/La_Paz";
			subpathByTimeZone[DeviceTimeZone.AmericaLima] = "America/Lima";
			subpathByTimeZone[DeviceTimeZone.AmericaLos_Angeles] = "America/Los_Angeles";
			subpathByTimeZone[DeviceTimeZone.AmericaLower_Princes] = "America/Lower_Princes";
			subpathByTimeZone[DeviceTimeZone.AmericaMaceio] = "America/Maceio";
			subpathByTimeZone[DeviceTimeZone.AmericaManagua] = "America/Managua";
			subpathByTimeZone[DeviceTimeZone.AmericaManaus] = "America/Manaus";
			subpathByTimeZone[DeviceTimeZone.AmericaMarigot] = "America/Marigot";
			subpathByTimeZone[DeviceTimeZone.AmericaMartinique] = "America/Martinique";
			subpathByTimeZone[DeviceTimeZone.AmericaMatamoros] = "America/Matamoros";
			subpathByTimeZone[DeviceTimeZone.AmericaMazatlan] = "America/Mazatlan";
			subpathByTimeZone[DeviceTimeZone.AmericaMenominee] = "America/Menominee";
			subpathByTimeZone[DeviceTimeZone.AmericaMerida] = "America/Merida";
			subpathByTimeZone[DeviceTimeZone.PacificMetlakatla] = "America/Metlakatla";
			subpathByTimeZone[DeviceTimeZone.AmericaMexico_City] = "America/Mexico_City";
			subpathByTimeZone[DeviceTimeZone.AmericaMiquelon] = "America/Miquelon";
			subpathByTimeZone[DeviceTimeZone.AmericaMoncton] = "America/Moncton";
			subpathByTimeZone[DeviceTimeZone.AmericaMonterrey] = "America/Monterrey";
			subpathByTimeZone[DeviceTimeZone.AmericaMontevideo] = "America/Montevideo";
			subpathByTimeZone[DeviceTimeZone.AmericaMontserrat] = "America/Montserrat";
			subpathByTimeZone[DeviceTimeZone.AmericaNassau] = "America/Nassau";
			subpathByTimeZone[DeviceTimeZone.AmericaNew_York] = "America/New_York";
			subpathByTimeZone[DeviceTimeZone.AmericaNipigon] = "America/Nipigon";
			subpathByTimeZone[DeviceTimeZone.PacificNome] = "America/Nome";
			subpathByTimeZone[DeviceTimeZone.AmericaNoronha] = "America/Noronha";
			subpathByTimeZone[DeviceTimeZone.AmericaNorth_DakotaBeulah] = "America/North_Dakota/Beulah";
			subpathByTimeZone[DeviceTimeZone.AmericaNorth_DakotaCenter] = "America/North_Dakota/Center";
			subpathByTimeZone[DeviceTimeZone.AmericaNorth_DakotaNew_Salem] = "America/North_Dakota/New_Salem";
			subpathByTimeZone[DeviceTimeZone.AmericaOjinaga] = "America/Ojinaga";
			subpathByTimeZone[DeviceTimeZone.AmericaPanama] = "America/Panama";
			subpathByTimeZone[DeviceTimeZone.AmericaPangnirtung] = "America/Pangnirtung";
			subpathByTimeZone[DeviceTimeZone.AmericaParamaribo] = "America/Paramaribo";
			subpathByTimeZone[DeviceTimeZone.AmericaPhoenix] = "America/Phoenix";
			subpathByTimeZone[DeviceTimeZone.AmericaPort_au_Prince] = "America/Port-au-Prince";
			subpathByTimeZone[DeviceTimeZone.AmericaPort_of_Spain] = "America/Port_of_Spain";
			subpathByTimeZone[DeviceTimeZone.AmericaPorto_Velho] = "America/Porto_Velho";
			subpathByTimeZone[DeviceTimeZone.AmericaPuerto_Rico] = "America/Puerto_Rico";
			subpathByTimeZone[DeviceTimeZone.AmericaRainy_River] = "America/Rainy_River";
			subpathByTimeZone[DeviceTimeZone.AmericaRankin_Inlet] = "America/Rankin_Inlet";
			subpathByTimeZone[DeviceTimeZone.AmericaRecife] = "America/Recife";
			subpathByTimeZone[DeviceTimeZone.AmericaRegina] = "America/Regina";
			subpathByTimeZone[DeviceTimeZone.AmericaResolute] = "America/Resolute";
			subpathByTimeZone[DeviceTimeZone.AmericaRio_Branco] = "America/Rio_Branco";
			subpathByTimeZone[DeviceTimeZone.AmericaSantarem] = "America/Santarem";
			subpathByTimeZone[DeviceTimeZone.AmericaSantiago] = "America/Santiago";
			subpathByTimeZone[DeviceTimeZone.AmericaSanto_Domingo] = "America/Santo_Domingo";
			subpathByTimeZone[DeviceTimeZone.AmericaSao_Paulo] = "America/Sao_Paulo";
			subpathByTimeZone[DeviceTimeZone.AmericaScoresbysund] = "America/Scoresbysund";
			subpathByTimeZone[DeviceTimeZone.PacificSitka] = "America/Sitka";
			subpathByTimeZone[DeviceTimeZone.AmericaSt_Barthelemy] = "America/St_Barthelemy";
			subpathByTimeZone[DeviceTimeZone.AmericaSt_Johns] = "America/St_Johns";
			subpathByTimeZone[DeviceTimeZone.AmericaSt_Kitts] = "America/St_Kitts";
			subpathByTimeZone[DeviceTimeZone.AmericaSt_Lucia] = "America/St_Lucia";
			subpathByTimeZone[DeviceTimeZone.AmericaSt_Thomas] = "America/St_Thomas";
			subpathByTimeZone[DeviceTimeZone.AmericaSt_Vincent] = "America/St_Vincent";
			subpathByTimeZone[DeviceTimeZone.AmericaSwift_Current] = "America/Swift_Current";
			subpathByTimeZone[DeviceTimeZone.AmericaTegucigalpa] = "America/Tegucigalpa";
			subpathByTimeZone[DeviceTimeZone.AmericaThule] = "America/Thule";
			subpathByTimeZone[DeviceTimeZone.AmericaThunder_Bay] = "America/Thunder_Bay";
			subpathByTimeZone[DeviceTimeZone.AmericaTijuana] = "America/Tijuana";
			subpathByTimeZone[DeviceTimeZone.AmericaToronto] = "America/Toronto";
			subpathByTimeZone[DeviceTimeZone.AmericaTortola] = "America/Tortola";
			subpathByTimeZone[DeviceTimeZone.AmericaVancouver] = "America/Vancouver";
			subpathByTimeZone[DeviceTimeZone.AmericaWhitehorse] = "America/Whitehorse";
			subpathByTimeZone[DeviceTimeZone.AmericaWinnipeg] = "America/Winnipeg";
			// As with the other Pacific-named members above, the reverse table returns this member
			// for the reported path "America/Yakutat".
			subpathByTimeZone[DeviceTimeZone.PacificYakutat] = "America/Yakutat";
			subpathByTimeZone[DeviceTimeZone.AmericaYellowknife] = "America/Yellowknife";
			subpathByTimeZone[DeviceTimeZone.AntarcticaCasey] = "Antarctica/Casey";
			subpathByTimeZone[DeviceTimeZone.AntarcticaDavis] = "Antarctica/Davis";
			subpathByTimeZone[DeviceTimeZone.AntarcticaDumontDUrville] = "Antarctica/DumontDUrville";
			subpathByTimeZone[DeviceTimeZone.AntarcticaMacquarie] = "Antarctica/Macquarie";
			subpathByTimeZone[DeviceTimeZone.AntarcticaMawson] = "Antarctica/Mawson";
			subpathByTimeZone[DeviceTimeZone.AntarcticaMcMurdo] = "Antarctica/McMurdo";
			subpathByTimeZone[DeviceTimeZone.AntarcticaPalmer] = "Antarctica/Palmer";
			subpathByTimeZone[DeviceTimeZone.AntarcticaRothera] = "Antarctica/Rothera";
			subpathByTimeZone[DeviceTimeZone.AntarcticaSyowa] = "Antarctica/Syowa";
			subpathByTimeZone[DeviceTimeZone.AntarcticaTroll] = "Antarctica/Troll";
			subpathByTimeZone[DeviceTimeZone.AntarcticaVostok] = "Antarctica/Vostok";
			subpathByTimeZone[DeviceTimeZone.ArcticLongyearbyen] = "Arctic/Longyearbyen";
			subpathByTimeZone[DeviceTimeZone.AsiaAden] = "Asia/Aden";
			subpathByTimeZone[DeviceTimeZone.AsiaAlmaty] = "Asia/Almaty";
			subpathByTimeZone[DeviceTimeZone.AsiaAmman] = "Asia/Amman";
			subpathByTimeZone[DeviceTimeZone.AsiaAnadyr] = "Asia/Anadyr";
			subpathByTimeZone[DeviceTimeZone.AsiaAqtau] = "Asia/Aqtau";
			subpathByTimeZone[DeviceTimeZone.AsiaAqtobe] = "Asia/Aqtobe";
			subpathByTimeZone[DeviceTimeZone.AsiaAshgabat] = "Asia/Ashgabat";
			subpathByTimeZone[DeviceTimeZone.AsiaBaghdad] = "Asia/Baghdad";
			subpathByTimeZone[DeviceTimeZone.AsiaBahrain] = "Asia/Bahrain";
			subpathByTimeZone[DeviceTimeZone.AsiaBaku] = "Asia/Baku";
			subpathByTimeZone[DeviceTimeZone.AsiaBangkok] = "Asia/Bangkok";
			subpathByTimeZone[DeviceTimeZone.AsiaBeirut] = "Asia/Beirut";
			subpathByTimeZone[DeviceTimeZone.AsiaBishkek] = "Asia/Bishkek";
			subpathByTimeZone[DeviceTimeZone.AsiaBrunei] = "Asia/Brunei";
			subpathByTimeZone[DeviceTimeZone.AsiaChita] = "Asia/Chita";
			subpathByTimeZone[DeviceTimeZone.AsiaChoibalsan] = "Asia/Choibalsan";
			subpathByTimeZone[DeviceTimeZone.AsiaColombo] = "Asia/Colombo";
			subpathByTimeZone[DeviceTimeZone.AsiaDamascus] = "Asia/Damascus";
			subpathByTimeZone[DeviceTimeZone.AsiaDhaka] = "Asia/Dhaka";
			subpathByTimeZone[DeviceTimeZone.AsiaDili] = "Asia/Dili";
			subpathByTimeZone[DeviceTimeZone.AsiaDubai] = "Asia/Dubai";
			subpathByTimeZone[DeviceTimeZone.AsiaDushanbe] = "Asia/Dushanbe";
			subpathByTimeZone[DeviceTimeZone.AsiaGaza] = "Asia/Gaza";
			subpathByTimeZone[DeviceTimeZone.AsiaHebron] = "Asia/Hebron";
			subpathByTimeZone[DeviceTimeZone.AsiaHo_Chi_Minh] = "Asia/Ho_Chi_Minh";
			subpathByTimeZone[DeviceTimeZone.AsiaHong_Kong] = "Asia/Hong_Kong";
			subpathByTimeZone[DeviceTimeZone.AsiaHovd] = "Asia/Hovd";
			subpathByTimeZone[DeviceTimeZone.AsiaIrkutsk] = "Asia/Irkutsk";
			subpathByTimeZone[DeviceTimeZone.AsiaJakarta] = "Asia/Jakarta";
			subpathByTimeZone[DeviceTimeZone.AsiaJayapura] = "Asia/Jayapura";
			subpathByTimeZone[DeviceTimeZone.AsiaJerusalem] = "Asia/Jerusalem";
			subpathByTimeZone[DeviceTimeZone.AsiaKabul] = "Asia/Kabul";
			subpathByTimeZone[DeviceTimeZone.AsiaKamchatka] = "Asia/Kamchatka";
			subpathByTimeZone[DeviceTimeZone.AsiaKarachi] = "Asia/Karachi";
			subpathByTimeZone[DeviceTimeZone.AsiaKathmandu] = "Asia/Kathmandu";
			subpathByTimeZone[DeviceTimeZone.AsiaKhandyga] = "Asia/Khandyga";
			subpathByTimeZone[DeviceTimeZone.AsiaKolkata] = "Asia/Kolkata";
			subpathByTimeZone[DeviceTimeZone.AsiaKrasnoyarsk] = "Asia/Krasnoyarsk";
			subpathByTimeZone[DeviceTimeZone.AsiaKuala_Lumpur] = "Asia/Kuala_Lumpur";
			subpathByTimeZone[DeviceTimeZone.AsiaKuching] = "Asia/Kuching";
			subpathByTimeZone[DeviceTimeZone.AsiaKuwait] = "Asia/Kuwait";
			subpathByTimeZone[DeviceTimeZone.AsiaMacau] = "Asia/Macau";
			subpathByTimeZone[DeviceTimeZone.AsiaMagadan] = "Asia/Magadan";
			subpathByTimeZone[DeviceTimeZone.AsiaMakassar] = "Asia/Makassar";
			subpathByTimeZone[DeviceTimeZone.AsiaManila] = "Asia/Manila";
			subpathByTimeZone[DeviceTimeZone.AsiaMuscat] = "Asia/Muscat";
			subpathByTimeZone[DeviceTimeZone.AsiaNicosia] = "Asia/Nicosia";
			subpathByTimeZone[DeviceTimeZone.AsiaNovokuznetsk] = "Asia/Novokuznetsk";
			subpathByTimeZone[DeviceTimeZone.AsiaNovosibirsk] = "Asia/Novosibirsk";
			subpathByTimeZone[DeviceTimeZone.AsiaOmsk] = "Asia/Omsk";
			subpathByTimeZone[DeviceTimeZone.AsiaOral] = "Asia/Oral";
			subpathByTimeZone[DeviceTimeZone.AsiaPhnom_Penh] = "Asia/Phnom_Penh";
			subpathByTimeZone[DeviceTimeZone.AsiaPontianak] = "Asia/Pontianak";
			subpathByTimeZone[DeviceTimeZone.AsiaPyongyang] = "Asia/Pyongyang";
			subpathByTimeZone[DeviceTimeZone.AsiaQatar] = "Asia/Qatar";
			subpathByTimeZone[DeviceTimeZone.AsiaQyzylorda] = "Asia/Qyzylorda";
			subpathByTimeZone[DeviceTimeZone.AsiaRangoon] = "Asia/Rangoon";
			subpathByTimeZone[DeviceTimeZone.AsiaRiyadh] = "Asia/Riyadh";
			subpathByTimeZone[DeviceTimeZone.AsiaSakhalin] = "Asia/Sakhalin";
			subpathByTimeZone[DeviceTimeZone.AsiaSamarkand] = "Asia/Samarkand";
			subpathByTimeZone[DeviceTimeZone.AsiaSeoul] = "Asia/Seoul";
			subpathByTimeZone[DeviceTimeZone.AsiaShanghai] = "Asia/Shanghai";
			subpathByTimeZone[DeviceTimeZone.AsiaSingapore] = "Asia/Singapore";
			subpathByTimeZone[DeviceTimeZone.AsiaSrednekolymsk] = "Asia/Srednekolymsk";
			subpathByTimeZone[DeviceTimeZone.AsiaTaipei] = "Asia/Taipei";
			subpathByTimeZone[DeviceTimeZone.AsiaTashkent] = "Asia/Tashkent";
			subpathByTimeZone[DeviceTimeZone.AsiaTbilisi] = "Asia/Tbilisi";
			subpathByTimeZone[DeviceTimeZone.AsiaTehran] = "Asia/Tehran";
			subpathByTimeZone[DeviceTimeZone.AsiaThimphu] = "Asia/Thimphu";
			subpathByTimeZone[DeviceTimeZone.AsiaTokyo] = "Asia/Tokyo";
			subpathByTimeZone[DeviceTimeZone.AsiaUlaanbaatar] = "Asia/Ulaanbaatar";
			subpathByTimeZone[DeviceTimeZone.AsiaUrumqi] = "Asia/Urumqi";
			subpathByTimeZone[DeviceTimeZone.AsiaUst_Nera] = "Asia/Ust-Nera";
			subpathByTimeZone[DeviceTimeZone.AsiaVientiane] = "Asia/Vientiane";
			subpathByTimeZone[DeviceTimeZone.AsiaVladivostok] = "Asia/Vladivostok";
			subpathByTimeZone[DeviceTimeZone.AsiaYakutsk] = "Asia/Yakutsk";
			subpathByTimeZone[DeviceTimeZone.AsiaYekaterinburg] = "Asia/Yekaterinburg";
			subpathByTimeZone[DeviceTimeZone.AsiaYerevan] = "Asia/Yerevan";
			subpathByTimeZone[DeviceTimeZone.AtlanticAzores] = "Atlantic/Azores";
			subpathByTimeZone[DeviceTimeZone.AtlanticBermuda] = "Atlantic/Bermuda";
			subpathByTimeZone[DeviceTimeZone.AtlanticCanary] = "Atlantic/Canary";
			subpathByTimeZone[DeviceTimeZone.AtlanticCape_Verde] = "Atlantic/Cape_Verde";
			subpathByTimeZone[DeviceTimeZone.AtlanticFaroe] = "Atlantic/Faroe";
			subpathByTimeZone[DeviceTimeZone.AtlanticMadeira] = "Atlantic/Madeira";
			subpathByTimeZone[DeviceTimeZone.AtlanticReykjavik] = "Atlantic/Reykjavik";
			subpathByTimeZone[DeviceTimeZone.AtlanticSouth_Georgia] = "Atlantic/South_Georgia";
			subpathByTimeZone[DeviceTimeZone.AtlanticSt_Helena] = "Atlantic/St_Helena";
			subpathByTimeZone[DeviceTimeZone.AtlanticStanley] = "Atlantic/Stanley";
			subpathByTimeZone[DeviceTimeZone.AustraliaAdelaide] = "Australia/Adelaide";
			subpathByTimeZone[DeviceTimeZone.AustraliaBrisbane] = "Australia/Brisbane";
			subpathByTimeZone[DeviceTimeZone.AustraliaBroken_Hill] = "Australia/Broken_Hill";
			subpathByTimeZone[DeviceTimeZone.AustraliaCurrie] = "Australia/Currie";
			subpathByTimeZone[DeviceTimeZone.AustraliaDarwin] = "Australia/Darwin";
			subpathByTimeZone[DeviceTimeZone.AustraliaEucla] = "Australia/Eucla";
			subpathByTimeZone[DeviceTimeZone.AustraliaHobart] = "Australia/Hobart";
			subpathByTimeZone[DeviceTimeZone.AustraliaLindeman] = "Australia/Lindeman";
			subpathByTimeZone[DeviceTimeZone.AustraliaLord_Howe] = "Australia/Lord_Howe";
			subpathByTimeZone[DeviceTimeZone.AustraliaMelbourne] = "Australia/Melbourne";
			subpathByTimeZone[DeviceTimeZone.AustraliaPerth] = "Australia/Perth";
			subpathByTimeZone[DeviceTimeZone.AustraliaSydney] = "Australia/Sydney";
			subpathByTimeZone[DeviceTimeZone.EuropeAmsterdam] = "Europe/Amsterdam";
			subpathByTimeZone[DeviceTimeZone.EuropeAndorra] = "Europe/Andorra";
			subpathByTimeZone[DeviceTimeZone.EuropeAthens] = "Europe/Athens";
			subpathByTimeZone[DeviceTimeZone.EuropeBelgrade] = "Europe/Belgrade";
			subpathByTimeZone[DeviceTimeZone.EuropeBerlin] = "Europe/Berlin";
			subpathByTimeZone[DeviceTimeZone.EuropeBratislava] = "Europe/Bratislava";
			subpathByTimeZone[DeviceTimeZone.EuropeBrussels] = "Europe/Brussels";
			subpathByTimeZone[DeviceTimeZone.EuropeBucharest] = "Europe/Bucharest";
			subpathByTimeZone[DeviceTimeZone.EuropeBudapest] = "Europe/Budapest";
			subpathByTimeZone[DeviceTimeZone.EuropeBusingen] = "Europe/Busingen";
			subpathByTimeZone[DeviceTimeZone.EuropeChisinau] = "Europe/Chisinau";
			subpathByTimeZone[DeviceTimeZone.EuropeCopenhagen] = "Europe/Copenhagen";
			subpathByTimeZone[DeviceTimeZone.EuropeDublin] = "Europe/Dublin";
			subpathByTimeZone[DeviceTimeZone.EuropeGibraltar] = "Europe/Gibraltar";
			subpathByTimeZone[DeviceTimeZone.EuropeGuernsey] = "Europe/Guernsey";
			subpathByTimeZone[DeviceTimeZone.EuropeHelsinki] = "Europe/Helsinki";
			subpathByTimeZone[DeviceTimeZone.EuropeIsle_of_Man] = "Europe/Isle_of_Man";
			subpathByTimeZone[DeviceTimeZone.EuropeIstanbul] = "Europe/Istanbul";
			subpathByTimeZone[DeviceTimeZone.EuropeJersey] = "Europe/Jersey";
			subpathByTimeZone[DeviceTimeZone.EuropeKaliningrad] = "Europe/Kaliningrad";
			subpathByTimeZone[DeviceTimeZone.EuropeKiev] = "Europe/Kiev";
			subpathByTimeZone[DeviceTimeZone.EuropeLisbon] = "Europe/Lisbon";
			subpathByTimeZone[DeviceTimeZone.EuropeLjubljana] = "Europe/Ljubljana";
			subpathByTimeZone[DeviceTimeZone.EuropeLondon] = "Europe/London";
			subpathByTimeZone[DeviceTimeZone.EuropeLuxembourg] = "Europe/Luxembourg";
			subpathByTimeZone[DeviceTimeZone.EuropeMadrid] = "Europe/Madrid";
			subpathByTimeZone[DeviceTimeZone.EuropeMalta] = "Europe/Malta";
			subpathByTimeZone[DeviceTimeZone.EuropeMariehamn] = "Europe/Mariehamn";
			subpathByTimeZone[DeviceTimeZone.EuropeMinsk] = "Europe/Minsk";
			subpathByTimeZone[DeviceTimeZone.EuropeMonaco] = "Europe/Monaco";
			subpathByTimeZone[DeviceTimeZone.EuropeMoscow] = "Europe/Moscow";
			subpathByTimeZone[DeviceTimeZone.EuropeOslo] = "Europe/Oslo";
			subpathByTimeZone[DeviceTimeZone.EuropeParis] = "Europe/Paris";
			subpathByTimeZone[DeviceTimeZone.EuropePodgorica] = "Europe/Podgorica";
			subpathByTimeZone[DeviceTimeZone.EuropePrague] = "Europe/Prague";
			subpathByTimeZone[DeviceTimeZone.EuropeRiga] = "Europe/Riga";
			subpathByTimeZone[DeviceTimeZone.EuropeRome] = "Europe/Rome";
			subpathByTimeZone[DeviceTimeZone.EuropeSamara] = "Europe/Samara";
			subpathByTimeZone[DeviceTimeZone.EuropeSan_Marino] = "Europe/San_Marino";
			subpathByTimeZone[DeviceTimeZone.EuropeSarajevo] = "Europe/Sarajevo";
			subpathByTimeZone[DeviceTimeZone.EuropeSimferopol] = "Europe/Simferopol";
			subpathByTimeZone[DeviceTimeZone.EuropeSkopje] = "Europe/Skopje";
			subpathByTimeZone[DeviceTimeZone.EuropeSofia] = "Europe/Sofia";
			subpathByTimeZone[DeviceTimeZone.EuropeStockholm] = "Europe/Stockholm";
			subpathByTimeZone[DeviceTimeZone.EuropeTallinn] = "Europe/Tallinn";
			subpathByTimeZone[DeviceTimeZone.EuropeTirane] = "Europe/Tirane";
			subpathByTimeZone[DeviceTimeZone.EuropeUzhgorod] = "Europe/Uzhgorod";
			subpathByTimeZone[DeviceTimeZone.EuropeVaduz] = "Europe/Vaduz";
			subpathByTimeZone[DeviceTimeZone.EuropeVatican] = "Europe/Vatican";
			subpathByTimeZone[DeviceTimeZone.EuropeVienna] = "Europe/Vienna";
			subpathByTimeZone[DeviceTimeZone.EuropeVilnius] = "Europe/Vilnius";
			subpathByTimeZone[DeviceTimeZone.EuropeVolgograd] = "Europe/Volgograd";
			subpathByTimeZone[DeviceTimeZone.EuropeWarsaw] = "Europe/Warsaw";
			subpathByTimeZone[DeviceTimeZone.EuropeZagreb] = "Europe/Zagreb";
			subpathByTimeZone[DeviceTimeZone.EuropeZaporozhye] = "Europe/Zaporozhye";
			subpathByTimeZone[DeviceTimeZone.EuropeZurich] = "Europe/Zurich";
			subpathByTimeZone[DeviceTimeZone.IndianAntananarivo] = "Indian/Antananarivo";
			subpathByTimeZone[DeviceTimeZone.IndianChagos] = "Indian/Chagos";
			subpathByTimeZone[DeviceTimeZone.IndianChristmas] = "Indian/Christmas";
			subpathByTimeZone[DeviceTimeZone.IndianCocos] = "Indian/Cocos";
			subpathByTimeZone[DeviceTimeZone.IndianComoro] = "Indian/Comoro";
			subpathByTimeZone[DeviceTimeZone.IndianKerguelen] = "Indian/Kerguelen";
			subpathByTimeZone[DeviceTimeZone.IndianMahe] = "Indian/Mahe";
			subpathByTimeZone[DeviceTimeZone.IndianMaldives] = "Indian/Maldives";
			subpathByTimeZone[DeviceTimeZone.IndianMauritius] = "Indian/Mauritius";
			subpathByTimeZone[DeviceTimeZone.IndianMayotte] = "Indian/Mayotte";
			subpathByTimeZone[DeviceTimeZone.IndianReunion] = "Indian/Reunion";
			subpathByTimeZone[DeviceTimeZone.PacificApia] = "Pacific/Apia";
			subpathByTimeZone[DeviceTimeZone.PacificAuckland] = "Pacific/Auckland";
			subpathByTimeZone[DeviceTimeZone.PacificBougainville] = "Pacific/Bougainville";
			subpathByTimeZone[DeviceTimeZone.PacificChatham] = "Pacific/Chatham";
			subpathByTimeZone[DeviceTimeZone.PacificChuuk] = "Pacific/Chuuk";
			subpathByTimeZone[DeviceTimeZone.PacificEaster] = "Pacific/Easter";
			subpathByTimeZone[DeviceTimeZone.PacificEfate] = "Pacific/Efate";
			subpathByTimeZone[DeviceTimeZone.PacificEnderbury] = "Pacific/Enderbury";
			subpathByTimeZone[DeviceTimeZone.PacificFakaofo] = "Pacific/Fakaofo";
			subpathByTimeZone[DeviceTimeZone.PacificFiji] = "Pacific/Fiji";
			subpathByTimeZone[DeviceTimeZone.PacificFunafuti] = "Pacific/Funafuti";
			subpathByTimeZone[DeviceTimeZone.PacificGalapagos] = "Pacific/Galapagos";
			subpathByTimeZone[DeviceTimeZone.PacificGambier] = "Pacific/Gambier";
			subpathByTimeZone[DeviceTimeZone.PacificGuadalcanal] = "Pacific/Guadalcanal";
			subpathByTimeZone[DeviceTimeZone.PacificGuam] = "Pacific/Guam";
			subpathByTimeZone[DeviceTimeZone.PacificHonolulu] = "Pacific/Honolulu";
			subpathByTimeZone[DeviceTimeZone.PacificJohnston] = "Pacific/Johnston";
			subpathByTimeZone[DeviceTimeZone.PacificKiritimati] = "Pacific/Kiritimati";
			subpathByTimeZone[DeviceTimeZone.PacificKosrae] = "Pacific/Kosrae";
			subpathByTimeZone[DeviceTimeZone.PacificKwajalein] = "Pacific/Kwajalein";
			subpathByTimeZone[DeviceTimeZone.PacificMajuro] = "Pacific/Majuro";
			subpathByTimeZone[DeviceTimeZone.PacificMarquesas] = "Pacific/Marquesas";
			subpathByTimeZone[DeviceTimeZone.PacificMidway] = "Pacific/Midway";
			subpathByTimeZone[DeviceTimeZone.PacificNauru] = "Pacific/Nauru";
			subpathByTimeZone[DeviceTimeZone.PacificNiue] = "Pacific/Niue";
			subpathByTimeZone[DeviceTimeZone.PacificNorfolk] = "Pacific/Norfolk";
			subpathByTimeZone[DeviceTimeZone.PacificNoumea] = "Pacific/Noumea";
			subpathByTimeZone[DeviceTimeZone.PacificPago_Pago] = "Pacific/Pago_Pago";
			subpathByTimeZone[DeviceTimeZone.PacificPalau] = "Pacific/Palau";
			subpathByTimeZone[DeviceTimeZone.PacificPitcairn] = "Pacific/Pitcairn";
			subpathByTimeZone[DeviceTimeZone.PacificPohnpei] = "Pacific/Pohnpei";
			subpathByTimeZone[DeviceTimeZone.PacificPort_Moresby] = "Pacific/Port_Moresby";
			subpathByTimeZone[DeviceTimeZone.PacificRarotonga] = "Pacific/Rarotonga";
			subpathByTimeZone[DeviceTimeZone.PacificSaipan] = "Pacific/Saipan";
			subpathByTimeZone[DeviceTimeZone.PacificTahiti] = "Pacific/Tahiti";
			subpathByTimeZone[DeviceTimeZone.PacificTarawa] = "Pacific/Tarawa";
			subpathByTimeZone[DeviceTimeZone.PacificTongatapu] = "Pacific/Tongatapu";
			subpathByTimeZone[DeviceTimeZone.PacificWake] = "Pacific/Wake";
			subpathByTimeZone[DeviceTimeZone.PacificWallis] = "Pacific/Wallis";
			// UTC has no region segment, so the tool must report exactly "UTC" for
			// RetrieveTimeZone to return this member.
			subpathByTimeZone[DeviceTimeZone.UTC] = "UTC";

			// The reverse table is derived from the forward one instead of being listed by hand,
			// so adding one line above updates both directions.
			foreach (var pair in subpathByTimeZone)
			{
				// Assigning through the indexer instead of calling Add means a path shared by two
				// members would not throw; the reverse entry would hold whichever member the
				// enumeration visits last.
				timeZoneBySubpath[pair.Value] = pair.Key;
			}
		}


		

		/// <summary>
		/// Retrieves the current time zone.
		/// </summary>
		/// <returns>The time zone currently set on the device</returns>
		public static DeviceTimeZone RetrieveTimeZone()
		{
			// Receives the tool's standard output, which is parsed only when the exit code is
			// zero.
			string processOutput;
			string processError;
			// Runs the tool with an empty argument string and waits for it to finish; the returned
			// exit code decides between parsing and throwing.
			if (DeviceHelper.ExecuteProcess(TimeDateControlToolName,
				string.Empty,
				ProcessStartType.Wait,
				out processOutput,
				true,
				out processError) == 0)
			{
				// The parser extracts the zone name from the raw report; the other query methods
				// below repeat the same tool run and parse independently, so each call starts a
				// new process.
				var toolOutput = new TimeDateCtlParser(processOutput);
				
				// A blank or missing zone name skips both lookups and falls through to
				// UnknownLocation at the end instead of throwing.
				if (!String.IsNullOrWhiteSpace(toolOutput.TimeZoneName))
				{
					// The "n/a" text is checked before the table lookup; the reverse table would
					// also map it to UnknownLocation, so both paths give the same result.
					if (toolOutput.TimeZoneName == "n/a")
					{
						//No time zone has been set yet
						return DeviceTimeZone.UnknownLocation;
					}
					DeviceTimeZone timeZone;
					// TryGetValue keeps a zone the operating system knows but the table lacks, for
					// example "Europe/Kyiv", from raising KeyNotFoundException; such a name falls
					// through to UnknownLocation.
					if (timeZoneBySubpath.TryGetValue(toolOutput.TimeZoneName, out timeZone))
					{
						return timeZone;
					}
				}
			}
			else
			{
				// Only a nonzero exit code reaches this branch; the message is logged with the
				// tool's error output before the same text goes into the exception.
				var errorMessage = "Unable to retrieve time zone information";
				Log.Error(errorMessage + ": " + processError);
				// The exception carries the tool name and its error output so callers can report
				// why the query failed; unlike a parse miss, a failed run never yields
				// UnknownLocation.
				throw new ExternalProcessException(errorMessage, TimeDateControlToolName, processError);
			}
			// Reached when the tool succeeded but the name was blank or not in the table, so
			// callers cannot tell an unmapped zone from one that was never set.
			return DeviceTimeZone.UnknownLocation;
		}

		/// <summary>
		/// Changes the device time zone to the one specified
		/// </summary>
		/// <param name="timeZone">A time zone</param>
		public static void ChangeTimeZone(DeviceTimeZone timeZone)
		{
			// Filled with the zone path only when the member is in the forward table; otherwise it
			// stays null and is not used.
			string subpath;
			// Any member with a table entry passes this test, including UnknownLocation; a value
			// cast from an integer that matches no entry goes to the else branch.
			if (subpathByTimeZone.TryGetValue(timeZone, out subpath))
			{
				string processOutput;
				string processError;
				// The argument string is the sub-command plus the path, for example "set-timezone
				// Asia/Tokyo", and the call waits for the tool to exit before the code is tested.
				if (DeviceHelper.ExecuteProcess(TimeDateControlToolName,
					SetTimeZoneCommand + subpath,
					ProcessStartType.Wait,
					out processOutput,
					true,
					out processError) != 0)
				{
					// Any nonzero exit code is treated as failure; the tool's standard output is
					// not examined.
					const string message = "Time zone set failed";
					// The command text for the exception is rebuilt from a literal prefix instead
					// of the two constants, so editing those constants does not change this
					// diagnostic string.
					string command = "timedatectl set-timezone " + subpath;
					var exception = new ExternalProcessException(message, command, processError);
					// This failure is logged at warning level with the exception attached, whereas
					// the query methods log their failures as errors.
					Log.Warn(message, exception);
					throw exception;
				}
			}
			else
			{
				//This is not something we expect to be thrown unless there is a bug in the UI
				var exception = 
					new InvalidEnumArgumentException("The specified enum value is unknown", (int)timeZone, typeof(DeviceTimeZone));
				// The exception is logged before being thrown so the rejected integer value is
				// recorded even if the caller swallows it.
				Log.Warn("Timezone set failed", exception);
				throw exception;
			}
		}

		/// <summary>
		/// Get whether the NTP Server is enabled or disabled.
		/// </summary>
		public static Boolean IsNtpEnabled()
		{
			// Same process run as RetrieveTimeZone; only a different field of the parsed report is
			// returned.
			string processOutput;
			string processError;
			// An empty argument string makes the tool print its status report, from which the NTP
			// enabled flag is read.
			if (DeviceHelper.ExecuteProcess(TimeDateControlToolName,
				string.Empty,
				ProcessStartType.Wait,
				out processOutput,
				true,
				out processError) == 0)
			{
				var toolOutput = new TimeDateCtlParser(processOutput);
				// The value comes straight from the parser's IsNTPEnabled flag; any default the
				// parser uses when the line is missing passes through unchanged.
				return toolOutput.IsNTPEnabled;
			}
			// Only a nonzero exit code reaches this point; there is no fallback value, so callers
			// must handle the exception, as SetTime does.
			var errorMessage = "Unable to retrieve NTP enabled information";
			Log.Error(errorMessage + ": " + processError);
			throw new ExternalProcessException(errorMessage, TimeDateControlToolName, processError);
		}

		/// <summary>
		/// Turn NTP Server on or off.
		/// 
		/// This will turn NTP Time Sync off if manual time setting will be used.
		/// </summary>
		/// <param name="state">True Enables NTP Server, False Disables NTP Server.</param>
		public static void EnableNTP(Boolean state)
		{
			// Both outputs are required by the ExecuteProcess signature; on success neither is
			// read.
			string processOutput;
			string processError;

			//Enable / Disable NTP Server
			if (DeviceHelper.ExecuteProcess(TimeDateControlToolName,
				SetNtpEnabledCommand + state.ToString(),
				ProcessStartType.Wait,
				out processOutput,
				true,
				out processError) != 0)
			{
				// A failed switch throws after logging; the NTP state is not read back afterwards,
				// so callers that need to confirm the change must call IsNtpEnabled.
				var errorMessage = "Unable to set NTP";
				Log.Error(errorMessage + ": " + processError);
				throw new ExternalProcessException(errorMessage, TimeDateControlToolName, processError);
			}
		}

		/// <summary>
		/// Get whether the NTP Server has synchronized the time with the network and whether the time has been explicitly set by setTime -- the sync is disabled.
		/// </summary>
		public static Boolean IsNtpSynchronized()
		{
			// Third independent run of the status query; this one reads the synchronized flag
			// instead of the enabled flag.
			string processOutput;
			string processError;
			if (DeviceHelper.ExecuteProcess(TimeDateControlToolName,
				string.Empty,
				ProcessStartType.Wait,
				out processOutput,
				true,
				out processError) == 0)
			{
				var toolOutput = new TimeDateCtlParser(processOutput);
				// The result reflects the report at the moment of the call; a sync that completes
				// later shows up only on a new call.
				return toolOutput.IsNTPSynchronized;
			}
			// Failure handling matches IsNtpEnabled: log at error level, then throw with the
			// tool's error output.
			var errorMessage = "Unable to retrieve NTP synchronized information";
			Log.Error(errorMessage + ": " + processError);
			throw new ExternalProcessException(errorMessage, TimeDateControlToolName, processError);
		}

		/// <summary>
		/// Gets the current NTP server located at the OS level.
		/// </summary>
		public static async Task<String> GetNTPServerAddressAsync()
		{
			// The empty string is the result both when the file is missing and when no line starts
			// with the key, so callers cannot tell those cases apart.
			var address = string.Empty;

			//Check to see if the file location used by the Ubuntu OS exists
			if (!File.Exists(NTPServerFilePath))
			{
				// A missing file is logged and reported as an empty address instead of letting
				// StreamReader throw FileNotFoundException.
				Log.Warn(NTPServerFilePath + " was not found. Cannot read NTP server address.");
				return address;
			}
						
			// The reader opens the file in read mode only; the using block closes it even when a
			// read throws.
			using (var streamReader = new StreamReader(NTPServerFilePath))
			{
				string contents;
				// ConfigureAwait(false) lets each continuation run without the caller's
				// synchronization context; the loop ends when ReadLineAsync returns null at end of
				// file.
				while ((contents = await streamReader.ReadLineAsync().ConfigureAwait(false)) != null)
				{
					// The key must start at the first character, so lines with leading spaces or a
					// comment marker such as "#NTP=" are skipped; the match is case-sensitive for
					// these ASCII letters.
					if (!String.IsNullOrWhiteSpace(contents) && contents.StartsWith("NTP="))
					{
						//Note that Ubuntu allows NTP servers to be separated by spaces such as: "NTP=0.ubuntu.pool.ntp.org 1.ubuntu.pool.ntp.org"
						address = contents.Substring("NTP=".Length);
						// Only the first matching line is used, and its whole remainder is
						// returned; for "NTP=a b" the result is "a b", with the space-separated
						// list kept intact.
						break;
					}
				}
			}
					
			// Returned as written in the file, with no trimming, so trailing spaces on the line
			// stay in the result.
			return address;
		}

		/// <summary>
		/// Sets the current NTP server located at the OS level.
		/// </summary>
		/// <param name="address">A string the defines the NTP server address.  Example: "0.ubuntu.pool.ntp.org 1.ubuntu.pool.ntp.org" or "time.nist.gov"</param>
		public static async Task<Boolean> SetNTPServerAddressAsync(String address)
		{
			// A null address passes this check; AppendFormat then writes it as empty text, so the
			// file ends up with the bare line "NTP=".
			if (address != null && address.IndexOfAny(new[] { '\r', '\n' }) >= 0)
			{
				// Rejecting embedded line breaks keeps the argument from adding further lines or
				// sections to the rewritten file.
				Log.Error("SetNTPServerAddressAsync passed an address containing a line break");
				// Throws before the file is touched, so a rejected call leaves the existing
				// configuration as it was.
				throw new ArgumentException("The NTP server address must be on a single line.", "address");
			}

			// The new file text is built in full first; the write replaces the whole file, so any
			// other keys previously in the file are not kept.
			var fileText = new StringBuilder();
			// AppendLine adds the environment's line terminator after the section header, which is
			// "\n" on Linux.
			fileText.AppendLine("[Time]");
			// No line terminator follows the key, so the file ends without a trailing newline; for
			// "time.nist.gov" the content is the header line followed by "NTP=time.nist.gov".
			fileText.AppendFormat("NTP={0}", address);

			//Check to see if the file location used by the Ubuntu OS exists
			if (!File.Exists(NTPServerFilePath))
			{
				// The file is never created here; a missing file yields false with a warning
				// instead of a write to a new path.
				Log.Warn(NTPServerFilePath + " was not found. Cannot change NTP server address.");
				return false;
			}

			// This StreamWriter constructor truncates the existing file and writes UTF-8 without a
			// byte-order mark, which is why the content must be complete before opening it.
			using (var streamWriter = new StreamWriter(NTPServerFilePath))
			{
				// The single write puts out the whole text; the using block then flushes and
				// closes the writer, so the data is on disk only after this block exits.
				await streamWriter.WriteAsync(fileText.ToString()).ConfigureAwait(false);
			}

			// True means the file was rewritten; the time service is not restarted here, so
			// whether the new servers take effect depends on what the caller does next.
			return true;
		}

		/// <summary>
		/// Sets the time to the specified SystemTime.
		/// Throws an exception if NTP is enabled.
		/// </summary>
		/// <param name="time">A system time.</param>
		public static void SetTime(SystemTime time)
		{
			// Checked first so a null argument never starts the tool; the parameter name in the
			// exception matches the method's parameter.
			if (time == null)
			{
				Log.Error("SetTime passed a null time object");
				throw new ArgumentNullException("time");
			}

			//Make sure NTP isn't enabled before changing the system time.
			//Device min/max times are in UTC but timedatectl set-time only handles
			//explicit times that are in the system timezone.
			try
			{
				// This starts a process of its own; when the call succeeds and reports NTP
				// enabled, the explicit time is refused because time sync would override it.
				if (IsNtpEnabled())
				{
					// InvalidOperationException is not caught by the handler below, so an
					// enabled-NTP result always reaches the caller and the clock is left
					// unchanged.
					const string message = "Time can't be explicitly set if NTP is enabled.";
					Log.Error(message);
					throw new InvalidOperationException(message);
				}
			}
			catch(ExternalProcessException)
			{
				// This scenario happens when the device has been set with an initial UTC time that is after midnight UTC but before midnight local time.
				// timedatectl set-time will fail with the following warning: "Please specify the year as first date component".
				// In this case let's solve the issue by setting the time and log a NTP error message for diagnostics if desired.
				// If we desire setting the system time before NTP has ever synched, we can then ignore the ExternalProcessException.
				Log.Error("Error when trying to determine if the NTP server is enabled. Assume it is disabled. Continue with the passed-in time to set.");
			}

			//Convert the UTC time to local
			DateTime timeToSet = time.DateTime.ToLocalTime();

			// Builds a quoted "YYYY-MM-DD hh:mm:ss" argument with zero padding, so a local time of
			// 9:05:03 becomes "09:05:03"; fractions of a second are dropped.
			string setOptions = String.Format("set-time \"{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}\"",
				timeToSet.Year,
				timeToSet.Month,
				timeToSet.Day,
				timeToSet.Hour,
				timeToSet.Minute,
				timeToSet.Second);

			string processOutput;
			string processError;
			// Waits for the tool to exit and treats any nonzero code as failure; the tool's
			// standard output is ignored.
			if (DeviceHelper.ExecuteProcess(TimeDateControlToolName, setOptions, ProcessStartType.Wait, out processOutput, true, out processError) != 0)
			{
				const string message = "Time set failed";
				// The char separator is appended as a space, so the exception's command text reads
				// exactly as it would on a shell line, for example timedatectl set-time "…".
				string command = TimeDateControlToolName + ' ' + setOptions;
				var exception = new ExternalProcessException(message, command, processError);
				// Logged at warning level with the exception attached before rethrowing, matching
				// ChangeTimeZone.
				Log.Warn(message, exception);
				throw exception;
			}
		}
	}
}
