/*
 * Maps a fixed list of device time zone choices to two strings each: an Area/Location zone
 * identifier such as "Europe/Paris" and a display label such as "(UTC+1:00) Paris". The static
 * constructor fills one shared dictionary a single time, before anything in DeviceTimeZones is
 * first used, so callers just index deviceTimeZoneList with a DeviceTimeZone value. The enum
 * supplies the keys and lists them by the offset written in their labels, from -11:00 up to
 * +14:00, with Unknown first. The dictionary is filled in identifier order instead, so the two
 * listings line up only by member name, never by position. The offsets are fixed text; nothing in
 * this class parses them or converts times.
 */
using System;
using System.Collections.Generic;

namespace NorreTra.TerminalCommands.Common.Utilities
{
    /// <summary>
    /// Holds only static members, so it can't be instantiated. All of its state is the one
    /// dictionary built by the static constructor; the two nested types define that dictionary's
    /// key and value.
    /// </summary>
    public static class DeviceTimeZones
    {



        /// <summary>
        /// Value stored in the table: one zone identifier string and one display label, both passed
        /// to the constructor by position. It is a class, so the dictionary holds references. Every
        /// lookup of a key returns the same object, and assigning TimeZone or UserDescription
        /// through it changes what every later lookup of that key sees.
        /// </summary>
        public class DeviceTimeZoneInfo
        {
            /// <summary>
            /// The argument order matters and nothing checks it: the identifier comes first and the
            /// label second, as in ("Asia/Tokyo", "(UTC+9:00) Tokyo"). Both are strings, so
            /// swapping them still compiles but puts the label where callers read the identifier.
            /// No validation is done, so null or free text is stored exactly as given.
            /// </summary>
            public DeviceTimeZoneInfo(string controllerTimeZone, string userDescription)
            {
                // The parameter named controllerTimeZone ends up in TimeZone. It is the
                // Area/Location form, which can have three slash-separated parts, as in
                // "America/Argentina/Buenos_Aires", and it keeps underscores and hyphens inside
                // place names.
                TimeZone = controllerTimeZone;
                // The label shown to people has the form "(UTC±H:MM) Place". Hours aren't
                // zero-padded, and a zero offset is written with a space instead of a sign, as in
                // "(UTC 0:00) London".
                UserDescription = userDescription;
            }
            /// <summary>
            /// Read by callers that need the identifier rather than the label. For Unknown it holds
            /// "n/a" rather than an identifier, and for the UTC entry it is the bare "UTC" with no
            /// slash.
            /// </summary>
            public string TimeZone { get; set; }
            /// <summary>
            /// Because hours aren't padded, ordinal string ordering of these labels doesn't follow
            /// the offsets. For example, "(UTC+10:00) Sydney" sorts before "(UTC+9:00) Tokyo"
            /// because '1' comes before '9'. To list zones by offset, order them by enum value,
            /// which already runs from the lowest written offset to the highest.
            /// </summary>
            public string UserDescription { get; set; }
        }

        /// <summary>
        /// The single lookup table, keyed by the enum. It is created and filled only in the static
        /// constructor below, which the runtime finishes before any read of this field goes
        /// through. Reading a missing key with the indexer throws KeyNotFoundException, for example
        /// an integer cast such as (DeviceTimeZone)999, while TryGetValue returns false instead.
        /// There is no reverse index: finding the key for an identifier such as "Europe/Paris"
        /// means scanning the values and comparing TimeZone with ordinary case-sensitive string
        /// equality.
        /// </summary>
        public static Dictionary<DeviceTimeZone, DeviceTimeZoneInfo> deviceTimeZoneList; 


        /// <summary>
        /// Runs once, before the first access to any static member of DeviceTimeZones, and other
        /// threads using the class wait until it has finished. If any statement here threw, the
        /// type would fail to initialise and every later use would raise
        /// TypeInitializationException. Each entry is therefore a plain constructor call with two
        /// constant strings.
        /// </summary>
        static DeviceTimeZones()
        {
            // A new dictionary with default equality for enum keys. No capacity is given, so it
            // grows as the entries below are stored. This is the only assignment to the field
            // inside this class.
            deviceTimeZoneList = new Dictionary<DeviceTimeZone, DeviceTimeZoneInfo>();

            // Unknown is the enum's zero value, so a DeviceTimeZone that was never assigned, or
            // default(DeviceTimeZone), still finds this entry. Both strings are "n/a", so code
            // that sends TimeZone onward gets "n/a" rather than a zone identifier unless it tests
            // for Unknown first.
            deviceTimeZoneList[DeviceTimeZone.Unknown] = new DeviceTimeZoneInfo("n/a", "n/a");
            // Entries are stored through the indexer rather than Add, so a key written twice keeps
            // only the later value instead of throwing. When adding or moving a line, check that
            // the enum member isn't already assigned elsewhere in this list. The lines are grouped
            // by the identifier's region prefix (Africa, America, Antarctica and so on), not by
            // enum order.
            deviceTimeZoneList[DeviceTimeZone.Africa_Abidjan] = new DeviceTimeZoneInfo("Africa/Abidjan","(UTC 0:00) Abidjan");
            deviceTimeZoneList[DeviceTimeZone.Africa_Accra] = new DeviceTimeZoneInfo("Africa/Accra","(UTC 0:00) Accra");
            deviceTimeZoneList[DeviceTimeZone.Africa_Addis_Ababa] = new DeviceTimeZoneInfo("Africa/Addis_Ababa","(UTC+3:00) Addis Ababa");
            deviceTimeZoneList[DeviceTimeZone.Africa_Algiers] = new DeviceTimeZoneInfo("Africa/Algiers","(UTC+1:00) Algiers");
            deviceTimeZoneList[DeviceTimeZone.Africa_Asmara] = new DeviceTimeZoneInfo("Africa/Asmara","(UTC+3:00) Asmara");
            deviceTimeZoneList[DeviceTimeZone.Africa_Bamako] = new DeviceTimeZoneInfo("Africa/Bamako","(UTC 0:00) Bamako");
            deviceTimeZoneList[DeviceTimeZone.Africa_Bangui] = new DeviceTimeZoneInfo("Africa/Bangui","(UTC+1:00) Bangui");
            deviceTimeZoneList[DeviceTimeZone.Africa_Banjul] = new DeviceTimeZoneInfo("Africa/Banjul","(UTC 0:00) Banjul");
            deviceTimeZoneList[DeviceTimeZone.Africa_Bissau] = new DeviceTimeZoneInfo("Africa/Bissau","(UTC 0:00) Bissau");
            deviceTimeZoneList[DeviceTimeZone.Africa_Blantyre] = new DeviceTimeZoneInfo("Africa/Blantyre","(UTC+2:00) Blantyre");
            deviceTimeZoneList[DeviceTimeZone.Africa_Brazzaville] = new DeviceTimeZoneInfo("Africa/Brazzaville","(UTC+1:00) Brazzaville");
            deviceTimeZoneList[DeviceTimeZone.Africa_Bujumbura] = new DeviceTimeZoneInfo("Africa/Bujumbura","(UTC+2:00) Bujumbura");
            deviceTimeZoneList[DeviceTimeZone.Africa_Cairo] = new DeviceTimeZoneInfo("Africa/Cairo","(UTC+2:00) Cairo");
            // The label says 0:00 while its neighbours in this group say +1:00 or more. A region
            // prefix doesn't fix the offset, so grouping zones by prefix won't group them by
            // offset.
            deviceTimeZoneList[DeviceTimeZone.Africa_Casablanca] = new DeviceTimeZoneInfo("Africa/Casablanca","(UTC 0:00) Casablanca");
            deviceTimeZoneList[DeviceTimeZone.Africa_Ceuta] = new DeviceTimeZoneInfo("Africa/Ceuta","(UTC+1:00) Ceuta");
            deviceTimeZoneList[DeviceTimeZone.Africa_Conakry] = new DeviceTimeZoneInfo("Africa/Conakry","(UTC 0:00) Conakry");
            deviceTimeZoneList[DeviceTimeZone.Africa_Dakar] = new DeviceTimeZoneInfo("Africa/Dakar","(UTC 0:00) Dakar");
            deviceTimeZoneList[DeviceTimeZone.Africa_Dar_es_Salaam] = new DeviceTimeZoneInfo("Africa/Dar_es_Salaam","(UTC+3:00) Dar es Salaam");
            deviceTimeZoneList[DeviceTimeZone.Africa_Djibouti] = new DeviceTimeZoneInfo("Africa/Djibouti","(UTC+3:00) Djibouti");
            deviceTimeZoneList[DeviceTimeZone.Africa_Douala] = new DeviceTimeZoneInfo("Africa/Douala","(UTC+1:00) Douala");
            // The label is typed out here, not derived from the identifier: "El_Aaiun" in the
            // identifier is written "El Aaiun" in the label. A new entry needs both strings
            // entered by hand and kept in agreement.
            deviceTimeZoneList[DeviceTimeZone.Africa_El_Aaiun] = new DeviceTimeZoneInfo("Africa/El_Aaiun","(UTC 0:00) El Aaiun");
            deviceTimeZoneList[DeviceTimeZone.Africa_Freetown] = new DeviceTimeZoneInfo("Africa/Freetown","(UTC 0:00) Freetown");
            deviceTimeZoneList[DeviceTimeZone.Africa_Gaborone] = new DeviceTimeZoneInfo("Africa/Gaborone","(UTC+2:00) Gaborone");
            deviceTimeZoneList[DeviceTimeZone.Africa_Harare] = new DeviceTimeZoneInfo("Africa/Harare","(UTC+2:00) Harare");
            deviceTimeZoneList[DeviceTimeZone.Africa_Johannesburg] = new DeviceTimeZoneInfo("Africa/Johannesburg","(UTC+2:00) Johannesburg");
            deviceTimeZoneList[DeviceTimeZone.Africa_Juba] = new DeviceTimeZoneInfo("Africa/Juba","(UTC+3:00) Juba");
            deviceTimeZoneList[DeviceTimeZone.Africa_Kampala] = new DeviceTimeZoneInfo("Africa/Kampala","(UTC+3:00) Kampala");
            deviceTimeZoneList[DeviceTimeZone.Africa_Khartoum] = new DeviceTimeZoneInfo("Africa/Khartoum","(UTC+3:00) Khartoum");
            deviceTimeZoneList[DeviceTimeZone.Africa_Kigali] = new DeviceTimeZoneInfo("Africa/Kigali","(UTC+2:00) Kigali");
            deviceTimeZoneList[DeviceTimeZone.Africa_Kinshasa] = new DeviceTimeZoneInfo("Africa/Kinshasa","(UTC+1:00) Kinshasa");
            deviceTimeZoneList[DeviceTimeZone.Africa_Lagos] = new DeviceTimeZoneInfo("Africa/Lagos","(UTC+1:00) Lagos");
            deviceTimeZoneList[DeviceTimeZone.Africa_Libreville] = new DeviceTimeZoneInfo("Africa/Libreville","(UTC+1:00) Libreville");
            deviceTimeZoneList[DeviceTimeZone.Africa_Lome] = new DeviceTimeZoneInfo("Africa/Lome","(UTC 0:00) Lome");
            deviceTimeZoneList[DeviceTimeZone.Africa_Luanda] = new DeviceTimeZoneInfo("Africa/Luanda","(UTC+1:00) Luanda");
            deviceTimeZoneList[DeviceTimeZone.Africa_Lubumbashi] = new DeviceTimeZoneInfo("Africa/Lubumbashi","(UTC+2:00) Lubumbashi");
            deviceTimeZoneList[DeviceTimeZone.Africa_Lusaka] = new DeviceTimeZoneInfo("Africa/Lusaka","(UTC+2:00) Lusaka");
            deviceTimeZoneList[DeviceTimeZone.Africa_Malabo] = new DeviceTimeZoneInfo("Africa/Malabo","(UTC+1:00) Malabo");
            deviceTimeZoneList[DeviceTimeZone.Africa_Maputo] = new DeviceTimeZoneInfo("Africa/Maputo","(UTC+2:00) Maputo");
            deviceTimeZoneList[DeviceTimeZone.Africa_Maseru] = new DeviceTimeZoneInfo("Africa/Maseru","(UTC+2:00) Maseru");
            deviceTimeZoneList[DeviceTimeZone.Africa_Mbabane] = new DeviceTimeZoneInfo("Africa/Mbabane","(UTC+2:00) Mbabane");
            deviceTimeZoneList[DeviceTimeZone.Africa_Mogadishu] = new DeviceTimeZoneInfo("Africa/Mogadishu","(UTC+3:00) Mogadishu");
            deviceTimeZoneList[DeviceTimeZone.Africa_Monrovia] = new DeviceTimeZoneInfo("Africa/Monrovia","(UTC 0:00) Monrovia");
            deviceTimeZoneList[DeviceTimeZone.Africa_Nairobi] = new DeviceTimeZoneInfo("Africa/Nairobi","(UTC+3:00) Nairobi");
            deviceTimeZoneList[DeviceTimeZone.Africa_Ndjamena] = new DeviceTimeZoneInfo("Africa/Ndjamena","(UTC+1:00) Ndjamena");
            deviceTimeZoneList[DeviceTimeZone.Africa_Niamey] = new DeviceTimeZoneInfo("Africa/Niamey","(UTC+1:00) Niamey");
            deviceTimeZoneList[DeviceTimeZone.Africa_Nouakchott] = new DeviceTimeZoneInfo("Africa/Nouakchott","(UTC 0:00) Nouakchott");
            deviceTimeZoneList[DeviceTimeZone.Africa_Ouagadougou] = new DeviceTimeZoneInfo("Africa/Ouagadougou","(UTC 0:00) Ouagadougou");
            // The identifier keeps its hyphen ("Africa/Porto-Novo") while the enum name uses an
            // underscore. Africa_Porto_Novo therefore can't be turned back into the identifier by
            // swapping characters in the name; the TimeZone string is the value to pass on.
            deviceTimeZoneList[DeviceTimeZone.Africa_Porto_Novo] = new DeviceTimeZoneInfo("Africa/Porto-Novo","(UTC+1:00) Porto-Novo");
            deviceTimeZoneList[DeviceTimeZone.Africa_Sao_Tome] = new DeviceTimeZoneInfo("Africa/Sao_Tome","(UTC 0:00) Sao Tome");
            deviceTimeZoneList[DeviceTimeZone.Africa_Tripoli] = new DeviceTimeZoneInfo("Africa/Tripoli","(UTC+2:00) Tripoli");
            deviceTimeZoneList[DeviceTimeZone.Africa_Tunis] = new DeviceTimeZoneInfo("Africa/Tunis","(UTC+1:00) Tunis");
            deviceTimeZoneList[DeviceTimeZone.Africa_Windhoek] = new DeviceTimeZoneInfo("Africa/Windhoek","(UTC+1:00) Windhoek");
            // Start of the America group. "(UTC-10:00) Adak" has a two-digit hour and the next
            // label, "(UTC-9:00) Anchorage", has one, which shows the unpadded hour format the
            // labels use throughout.
            deviceTimeZoneList[DeviceTimeZone.America_Adak] = new DeviceTimeZoneInfo("America/Adak","(UTC-10:00) Adak");
            deviceTimeZoneList[DeviceTimeZone.America_Anchorage] = new DeviceTimeZoneInfo("America/Anchorage","(UTC-9:00) Anchorage");
            deviceTimeZoneList[DeviceTimeZone.America_Anguilla] = new DeviceTimeZoneInfo("America/Anguilla","(UTC-4:00) Anguilla");
            deviceTimeZoneList[DeviceTimeZone.America_Antigua] = new DeviceTimeZoneInfo("America/Antigua","(UTC-4:00) Antigua");
            deviceTimeZoneList[DeviceTimeZone.America_Araguaina] = new DeviceTimeZoneInfo("America/Araguaina","(UTC-3:00) Araguaina");
            // A three-part identifier. The enum name turns both slashes into underscores and also
            // keeps the underscore inside "Buenos_Aires", so the name
            // America_Argentina_Buenos_Aires gives no way to tell which underscores were slashes.
            // The label drops the middle part and shows only "Buenos Aires".
            deviceTimeZoneList[DeviceTimeZone.America_Argentina_Buenos_Aires] = new DeviceTimeZoneInfo("America/Argentina/Buenos_Aires","(UTC-3:00) Buenos Aires");
            deviceTimeZoneList[DeviceTimeZone.America_Argentina_Catamarca] = new DeviceTimeZoneInfo("America/Argentina/Catamarca","(UTC-3:00) Catamarca");
            deviceTimeZoneList[DeviceTimeZone.America_Argentina_Cordoba] = new DeviceTimeZoneInfo("America/Argentina/Cordoba","(UTC-3:00) Cordoba");
            deviceTimeZoneList[DeviceTimeZone.America_Argentina_Jujuy] = new DeviceTimeZoneInfo("America/Argentina/Jujuy","(UTC-3:00) Jujuy");
            deviceTimeZoneList[DeviceTimeZone.America_Argentina_La_Rioja] = new DeviceTimeZoneInfo("America/Argentina/La_Rioja","(UTC-3:00) La Rioja");
            deviceTimeZoneList[DeviceTimeZone.America_Argentina_Mendoza] = new DeviceTimeZoneInfo("America/Argentina/Mendoza","(UTC-3:00) Mendoza");
            deviceTimeZoneList[DeviceTimeZone.America_Argentina_Rio_Gallegos] = new DeviceTimeZoneInfo("America/Argentina/Rio_Gallegos","(UTC-3:00) Rio Gallegos");
            deviceTimeZoneList[DeviceTimeZone.America_Argentina_Salta] = new DeviceTimeZoneInfo("America/Argentina/Salta","(UTC-3:00) Salta");
            deviceTimeZoneList[DeviceTimeZone.America_Argentina_San_Juan] = new DeviceTimeZoneInfo("America/Argentina/San_Juan","(UTC-3:00) San Juan");
            deviceTimeZoneList[DeviceTimeZone.America_Argentina_San_Luis] = new DeviceTimeZoneInfo("America/Argentina/San_Luis","(UTC-3:00) San Luis");
            deviceTimeZoneList[DeviceTimeZone.America_Argentina_Tucuman] = new DeviceTimeZoneInfo("America/Argentina/Tucuman","(UTC-3:00) Tucuman");
            deviceTimeZoneList[DeviceTimeZone.America_Argentina_Ushuaia] = new DeviceTimeZoneInfo("America/Argentina/Ushuaia","(UTC-3:00) Ushuaia");
            deviceTimeZoneList[DeviceTimeZone.America_Aruba] = new DeviceTimeZoneInfo("America/Aruba","(UTC-4:00) Aruba");
            deviceTimeZoneList[DeviceTimeZone.America_Asuncion] = new DeviceTimeZoneInfo("America/Asuncion","(UTC-4:00) Asuncion");
            deviceTimeZoneList[DeviceTimeZone.America_Atikokan] = new DeviceTimeZoneInfo("America/Atikokan","(UTC-5:00) Atikokan");
            deviceTimeZoneList[DeviceTimeZone.America_Bahia] = new DeviceTimeZoneInfo("America/Bahia","(UTC-3:00) Bahia");
            deviceTimeZoneList[DeviceTimeZone.America_Bahia_Banderas] = new DeviceTimeZoneInfo("America/Bahia_Banderas","(UTC-6:00) Bahia Banderas");
            deviceTimeZoneList[DeviceTimeZone.America_Barbados] = new DeviceTimeZoneInfo("America/Barbados","(UTC-4:00) Barbados");
            deviceTimeZoneList[DeviceTimeZone.America_Belem] = new DeviceTimeZoneInfo("America/Belem","(UTC-3:00) Belem");
            deviceTimeZoneList[DeviceTimeZone.America_Belize] = new DeviceTimeZoneInfo("America/Belize","(UTC-6:00) Belize");
            deviceTimeZoneList[DeviceTimeZone.America_Blanc_Sablon] = new DeviceTimeZoneInfo("America/Blanc-Sablon","(UTC-4:00) Blanc-Sablon");
            deviceTimeZoneList[DeviceTimeZone.America_Boa_Vista] = new DeviceTimeZoneInfo("America/Boa_Vista","(UTC-4:00) Boa Vista");
            deviceTimeZoneList[DeviceTimeZone.America_Bogota] = new DeviceTimeZoneInfo("America/Bogota","(UTC-5:00) Bogota");
            deviceTimeZoneList[DeviceTimeZone.America_Boise] = new DeviceTimeZoneInfo("America/Boise","(UTC-7:00) Boise");
            deviceTimeZoneList[DeviceTimeZone.America_Cambridge_Bay] = new DeviceTimeZoneInfo("America/Cambridge_Bay","(UTC-7:00) Cambridge Bay");
            deviceTimeZoneList[DeviceTimeZone.America_Campo_Grande] = new DeviceTimeZoneInfo("America/Campo_Grande","(UTC-4:00) Campo Grande");
            deviceTimeZoneList[DeviceTimeZone.America_Cancun] = new DeviceTimeZoneInfo("America/Cancun","(UTC-5:00) Cancun");
            deviceTimeZoneList[DeviceTimeZone.America_Caracas] = new DeviceTimeZoneInfo("America/Caracas","(UTC-4:00) Caracas");
            deviceTimeZoneList[DeviceTimeZone.America_Cayenne] = new DeviceTimeZoneInfo("America/Cayenne","(UTC-3:00) Cayenne");
            deviceTimeZoneList[DeviceTimeZone.America_Cayman] = new DeviceTimeZoneInfo("America/Cayman","(UTC-5:00) Cayman");
            deviceTimeZoneList[DeviceTimeZone.America_Chicago] = new DeviceTimeZoneInfo("America/Chicago","(UTC-6:00) Chicago");
            deviceTimeZoneList[DeviceTimeZone.America_Chihuahua] = new DeviceTimeZoneInfo("America/Chihuahua","(UTC-7:00) Chihuahua");
            deviceTimeZoneList[DeviceTimeZone.America_Costa_Rica] = new DeviceTimeZoneInfo("America/Costa_Rica","(UTC-6:00) Costa Rica");
            deviceTimeZoneList[DeviceTimeZone.America_Creston] = new DeviceTimeZoneInfo("America/Creston","(UTC-7:00) Creston");
            deviceTimeZoneList[DeviceTimeZone.America_Cuiaba] = new DeviceTimeZoneInfo("America/Cuiaba","(UTC-4:00) Cuiaba");
            deviceTimeZoneList[DeviceTimeZone.America_Curacao] = new DeviceTimeZoneInfo("America/Curacao","(UTC-4:00) Curacao");
            deviceTimeZoneList[DeviceTimeZone.America_Danmarkshavn] = new DeviceTimeZoneInfo("America/Danmarkshavn","(UTC 0:00) Danmarkshavn");
            deviceTimeZoneList[DeviceTimeZone.America_Dawson] = new DeviceTimeZoneInfo("America/Dawson","(UTC-8:00) Dawson");
            deviceTimeZoneList[DeviceTimeZone.America_Dawson_Creek] = new DeviceTimeZoneInfo("America/Dawson_Creek","(UTC-7:00) Dawson Creek");
            deviceTimeZoneList[DeviceTimeZone.America_Denver] = new DeviceTimeZoneInfo("America/Denver","(UTC-7:00) Denver");
            deviceTimeZoneList[DeviceTimeZone.America_Detroit] = new DeviceTimeZoneInfo("America/Detroit","(UTC-5:00) Detroit");
            deviceTimeZoneList[DeviceTimeZone.America_Dominica] = new DeviceTimeZoneInfo("America/Dominica","(UTC-4:00) Dominica");
            deviceTimeZoneList[DeviceTimeZone.America_Edmonton] = new DeviceTimeZoneInfo("America/Edmonton","(UTC-7:00) Edmonton");
            deviceTimeZoneList[DeviceTimeZone.America_Eirunepe] = new DeviceTimeZoneInfo("America/Eirunepe","(UTC-5:00) Eirunepe");
            deviceTimeZoneList[DeviceTimeZone.America_El_Salvador] = new DeviceTimeZoneInfo("America/El_Salvador","(UTC-6:00) El Salvador");
            deviceTimeZoneList[DeviceTimeZone.America_Fort_Nelson] = new DeviceTimeZoneInfo("America/Fort_Nelson","(UTC-7:00) Fort Nelson");
            deviceTimeZoneList[DeviceTimeZone.America_Fortaleza] = new DeviceTimeZoneInfo("America/Fortaleza","(UTC-3:00) Fortaleza");
            deviceTimeZoneList[DeviceTimeZone.America_Glace_Bay] = new DeviceTimeZoneInfo("America/Glace_Bay","(UTC-4:00) Glace Bay");
            deviceTimeZoneList[DeviceTimeZone.America_Godthab] = new DeviceTimeZoneInfo("America/Godthab","(UTC-3:00) Godthab");
            deviceTimeZoneList[DeviceTimeZone.America_Goose_Bay] = new DeviceTimeZoneInfo("America/Goose_Bay","(UTC-4:00) Goose Bay");
            deviceTimeZoneList[DeviceTimeZone.America_Grand_Turk] = new DeviceTimeZoneInfo("America/Grand_Turk","(UTC-4:00) Grand Turk");
            deviceTimeZoneList[DeviceTimeZone.America_Grenada] = new DeviceTimeZoneInfo("America/Grenada","(UTC-4:00) Grenada");
            deviceTimeZoneList[DeviceTimeZone.America_Guadeloupe] = new DeviceTimeZoneInfo("America/Guadeloupe","(UTC-4:00) Guadeloupe");
            deviceTimeZoneList[DeviceTimeZone.America_Guatemala] = new DeviceTimeZoneInfo("America/Guatemala","(UTC-6:00) Guatemala");
            deviceTimeZoneList[DeviceTimeZone.America_Guayaquil] = new DeviceTimeZoneInfo("America/Guayaquil","(UTC-5:00) Guayaquil");
            deviceTimeZoneList[DeviceTimeZone.America_Guyana] = new DeviceTimeZoneInfo("America/Guyana","(UTC-4:00) Guyana");
            deviceTimeZoneList[DeviceTimeZone.America_Halifax] = new DeviceTimeZoneInfo("America/Halifax","(UTC-4:00) Halifax");
            deviceTimeZoneList[DeviceTimeZone.America_Havana] = new DeviceTimeZoneInfo("America/Havana","(UTC-5:00) Havana");
            deviceTimeZoneList[DeviceTimeZone.America_Hermosillo] = new DeviceTimeZoneInfo("America/Hermosillo","(UTC-7:00) Hermosillo");
            // The label keeps only the last part of the identifier, "Indianapolis", and leaves out
            // the "Indiana" level that marks this group. To tell zones apart, use the enum key or
            // the TimeZone string rather than the label.
            deviceTimeZoneList[DeviceTimeZone.America_Indiana_Indianapolis] = new DeviceTimeZoneInfo("America/Indiana/Indianapolis","(UTC-5:00) Indianapolis");
            deviceTimeZoneList[DeviceTimeZone.America_Indiana_Knox] = new DeviceTimeZoneInfo("America/Indiana/Knox","(UTC-6:00) Knox");
            deviceTimeZoneList[DeviceTimeZone.America_Indiana_Marengo] = new DeviceTimeZoneInfo("America/Indiana/Marengo","(UTC-5:00) Marengo");
            deviceTimeZoneList[DeviceTimeZone.America_Indiana_Petersburg] = new DeviceTimeZoneInfo("America/Indiana/Petersburg","(UTC-5:00) Petersburg");
            deviceTimeZoneList[DeviceTimeZone.America_Indiana_Tell_City] = new DeviceTimeZoneInfo("America/Indiana/Tell_City","(UTC-6:00) Tell City");
            deviceTimeZoneList[DeviceTimeZone.America_Indiana_Vevay] = new DeviceTimeZoneInfo("America/Indiana/Vevay","(UTC-5:00) Vevay");
            deviceTimeZoneList[DeviceTimeZone.America_Indiana_Vincennes] = new DeviceTimeZoneInfo("America/Indiana/Vincennes","(UTC-5:00) Vincennes");
            deviceTimeZoneList[DeviceTimeZone.America_Indiana_Winamac] = new DeviceTimeZoneInfo("America/Indiana/Winamac","(UTC-5:00) Winamac");
            deviceTimeZoneList[DeviceTimeZone.America_Inuvik] = new DeviceTimeZoneInfo("America/Inuvik","(UTC-7:00) Inuvik");
            deviceTimeZoneList[DeviceTimeZone.America_Iqaluit] = new DeviceTimeZoneInfo("America/Iqaluit","(UTC-5:00) Iqaluit");
            deviceTimeZoneList[DeviceTimeZone.America_Jamaica] = new DeviceTimeZoneInfo("America/Jamaica","(UTC-5:00) Jamaica");
            deviceTimeZoneList[DeviceTimeZone.America_Juneau] = new DeviceTimeZoneInfo("America/Juneau","(UTC-9:00) Juneau");
            deviceTimeZoneList[DeviceTimeZone.America_Kentucky_Louisville] = new DeviceTimeZoneInfo("America/Kentucky/Louisville","(UTC-5:00) Louisville");
            deviceTimeZoneList[DeviceTimeZone.America_Kentucky_Monticello] = new DeviceTimeZoneInfo("America/Kentucky/Monticello","(UTC-5:00) Monticello");
            deviceTimeZoneList[DeviceTimeZone.America_Kralendijk] = new DeviceTimeZoneInfo("America/Kralendijk","(UTC-4:00) Kralendijk");
            deviceTimeZoneList[DeviceTimeZone.America_La_Paz] = new DeviceTimeZoneInfo("America/La_Paz","(UTC-4:00) La Paz");
            deviceTimeZoneList[DeviceTimeZone.America_Lima] = new DeviceTimeZoneInfo("America/Lima","(UTC-5:00) Lima");
            deviceTimeZoneList[DeviceTimeZone.America_Los_Angeles] = new DeviceTimeZoneInfo("America/Los_Angeles","(UTC-8:00) Los Angeles");
            deviceTimeZoneList[DeviceTimeZone.America_Lower_Princes] = new DeviceTimeZoneInfo("America/Lower_Princes","(UTC-4:00) Lower Princes");
            deviceTimeZoneList[DeviceTimeZone.America_Maceio] = new DeviceTimeZoneInfo("America/Maceio","(UTC+3:00) Maceio");
            deviceTimeZoneList[DeviceTimeZone.America_Managua] = new DeviceTimeZoneInfo("America/Managua","(UTC-6:00) Managua");
            deviceTimeZoneList[DeviceTimeZone.America_Manaus] = new DeviceTimeZoneInfo("America/Manaus","(UTC-4:00) Manaus");
            deviceTimeZoneList[DeviceTimeZone.America_Marigot] = new DeviceTimeZoneInfo("America/Marigot","(UTC-4:00) Marigot");
            deviceTimeZoneList[DeviceTimeZone.America_Martinique] = new DeviceTimeZoneInfo("America/Martinique","(UTC-4:00) Martinique");
            deviceTimeZoneList[DeviceTimeZone.America_Matamoros] = new DeviceTimeZoneInfo("America/Matamoros","(UTC-6:00) Matamoros");
            deviceTimeZoneList[DeviceTimeZone.America_Mazatlan] = new DeviceTimeZoneInfo("America/Mazatlan","(UTC-7:00) Mazatlan");
            deviceTimeZoneList[DeviceTimeZone.America_Menominee] = new DeviceTimeZoneInfo("America/Menominee","(UTC-6:00) Menominee");
            deviceTimeZoneList[DeviceTimeZone.America_Merida] = new DeviceTimeZoneInfo("America/Merida","(UTC-6:00) Merida");
            deviceTimeZoneList[DeviceTimeZone.America_Metlakatla] = new DeviceTimeZoneInfo("America/Metlakatla","(UTC-9:00) Metlakatla");
            deviceTimeZoneList[DeviceTimeZone.America_Mexico_City] = new DeviceTimeZoneInfo("America/Mexico_City","(UTC-6:00) Mexico City");
            deviceTimeZoneList[DeviceTimeZone.America_Miquelon] = new DeviceTimeZoneInfo("America/Miquelon","(UTC-3:00) Miquelon");
            deviceTimeZoneList[DeviceTimeZone.America_Moncton] = new DeviceTimeZoneInfo("America/Moncton","(UTC-4:00) Moncton");
            deviceTimeZoneList[DeviceTimeZone.America_Monterrey] = new DeviceTimeZoneInfo("America/Monterrey","(UTC-6:00) Monterrey");
            deviceTimeZoneList[DeviceTimeZone.America_Montevideo] = new DeviceTimeZoneInfo("America/Montevideo","(UTC-3:00) Montevideo");
            deviceTimeZoneList[DeviceTimeZone.America_Montserrat] = new DeviceTimeZoneInfo("America/Montserrat","(UTC-4:00) Montserrat");
            deviceTimeZoneList[DeviceTimeZone.America_Nassau] = new DeviceTimeZoneInfo("America/Nassau","(UTC-5:00) Nassau");
            deviceTimeZoneList[DeviceTimeZone.America_New_York] = new DeviceTimeZoneInfo("America/New_York","(UTC-5:00) New York");
            deviceTimeZoneList[DeviceTimeZone.America_Nipigon] = new DeviceTimeZoneInfo("America/Nipigon","(UTC-5:00) Nipigon");
            deviceTimeZoneList[DeviceTimeZone.America_Nome] = new DeviceTimeZoneInfo("America/Nome","(UTC-9:00) Nome");
            // One of the -2:00 labels. In the enum, America_Noronha sits between the -3:00 run and
            // Atlantic_South_Georgia, the other -2:00 zone, rather than among the America members.
            deviceTimeZoneList[DeviceTimeZone.America_Noronha] = new DeviceTimeZoneInfo("America/Noronha","(UTC-2:00) Noronha");
            deviceTimeZoneList[DeviceTimeZone.America_North_Dakota_Beulah] = new DeviceTimeZoneInfo("America/North_Dakota/Beulah","(UTC-6:00) Beulah");
            deviceTimeZoneList[DeviceTimeZone.America_North_Dakota_Center] = new DeviceTimeZoneInfo("America/North_Dakota/Center","(UTC-6:00) Center");
            deviceTimeZoneList[DeviceTimeZone.America_North_Dakota_New_Salem] = new DeviceTimeZoneInfo("America/North_Dakota/New_Salem","(UTC-6:00) New Salem");
            deviceTimeZoneList[DeviceTimeZone.America_Ojinaga] = new DeviceTimeZoneInfo("America/Ojinaga","(UTC-7:00) Ojinaga");
            deviceTimeZoneList[DeviceTimeZone.America_Panama] = new DeviceTimeZoneInfo("America/Panama","(UTC-5:00) Panama");
            deviceTimeZoneList[DeviceTimeZone.America_Pangnirtung] = new DeviceTimeZoneInfo("America/Pangnirtung","(UTC-5:00) Pangnirtung");
            deviceTimeZoneList[DeviceTimeZone.America_Paramaribo] = new DeviceTimeZoneInfo("America/Paramaribo","(UTC-3:00) Paramaribo");
            deviceTimeZoneList[DeviceTimeZone.America_Phoenix] = new DeviceTimeZoneInfo("America/Phoenix","(UTC-7:00) Phoenix");
            // Hyphens inside the place name survive in the identifier, "America/Port-au-Prince",
            // but become underscores in the enum name America_Port_au_Prince. The label keeps the
            // hyphens as "Port-au-Prince".
            deviceTimeZoneList[DeviceTimeZone.America_Port_au_Prince] = new DeviceTimeZoneInfo("America/Port-au-Prince","(UTC-5:00) Port-au-Prince");
            deviceTimeZoneList[DeviceTimeZone.America_Port_of_Spain] = new DeviceTimeZoneInfo("America/Port_of_Spain","(UTC-4:00) Port of Spain");
            deviceTimeZoneList[DeviceTimeZone.America_Porto_Velho] = new DeviceTimeZoneInfo("America/Porto_Velho","(UTC-4:00) Porto Velho");
            deviceTimeZoneList[DeviceTimeZone.America_Puerto_Rico] = new DeviceTimeZoneInfo("America/Puerto_Rico","(UTC-4:00) Puerto Rico");
            deviceTimeZoneList[DeviceTimeZone.America_Rainy_River] = new DeviceTimeZoneInfo("America/Rainy_River","(UTC-6:00) Rainy River");
            deviceTimeZoneList[DeviceTimeZone.America_Rankin_Inlet] = new DeviceTimeZoneInfo("America/Rankin_Inlet","(UTC-6:00) Rankin Inlet");
            deviceTimeZoneList[DeviceTimeZone.America_Recife] = new DeviceTimeZoneInfo("America/Recife","(UTC-3:00) Recife");
            deviceTimeZoneList[DeviceTimeZone.America_Regina] = new DeviceTimeZoneInfo("America/Regina","(UTC-6:00) Regina");
            deviceTimeZoneList[DeviceTimeZone.America_Resolute] = new DeviceTimeZoneInfo("America/Resolute","(UTC-6:00) Resolute");
            deviceTimeZoneList[DeviceTimeZone.America_Rio_Branco] = new DeviceTimeZoneInfo("America/Rio_Branco","(UTC-5:00) Rio Branco");
            deviceTimeZoneList[DeviceTimeZone.America_Santarem] = new DeviceTimeZoneInfo("America/Santarem","(UTC-3:00) Santarem");
            deviceTimeZoneList[DeviceTimeZone.America_Santiago] = new DeviceTimeZoneInfo("America/Santiago","(UTC-4:00) Santiago");
            deviceTimeZoneList[DeviceTimeZone.America_Santo_Domingo] = new DeviceTimeZoneInfo("America/Santo_Domingo","(UTC-4:00) Santo Domingo");
            deviceTimeZoneList[DeviceTimeZone.America_Sao_Paulo] = new DeviceTimeZoneInfo("America/Sao_Paulo","(UTC-3:00) Sao Paulo");
            // Listed under the America prefix but labelled -1:00, so the enum places it after
            // Atlantic_Cape_Verde with the other -1:00 zones.
            deviceTimeZoneList[DeviceTimeZone.America_Scoresbysund] = new DeviceTimeZoneInfo("America/Scoresbysund","(UTC-1:00) Scoresbysund");
            deviceTimeZoneList[DeviceTimeZone.America_Sitka] = new DeviceTimeZoneInfo("America/Sitka","(UTC-9:00) Sitka");
            deviceTimeZoneList[DeviceTimeZone.America_St_Barthelemy] = new DeviceTimeZoneInfo("America/St_Barthelemy","(UTC-4:00) St Barthelemy");
            // A negative offset with minutes. The sign covers both the hours and the minutes, so
            // "-3:30" is -(3×60 + 30) = -210 minutes, not -180 + 30 = -150. Any code that splits a
            // label at the colon has to apply the minus to the 30 as well.
            deviceTimeZoneList[DeviceTimeZone.America_St_Johns] = new DeviceTimeZoneInfo("America/St_Johns","(UTC-3:30) St Johns");
            deviceTimeZoneList[DeviceTimeZone.America_St_Kitts] = new DeviceTimeZoneInfo("America/St_Kitts","(UTC-4:00) St Kitts");
            deviceTimeZoneList[DeviceTimeZone.America_St_Lucia] = new DeviceTimeZoneInfo("America/St_Lucia","(UTC-4:00) St Lucia");
            deviceTimeZoneList[DeviceTimeZone.America_St_Thomas] = new DeviceTimeZoneInfo("America/St_Thomas","(UTC-4:00) St Thomas");
            deviceTimeZoneList[DeviceTimeZone.America_St_Vincent] = new DeviceTimeZoneInfo("America/St_Vincent","(UTC-4:00) St Vincent");
            deviceTimeZoneList[DeviceTimeZone.America_Swift_Current] = new DeviceTimeZoneInfo("America/Swift_Current","(UTC-6:00) Swift Current");
            deviceTimeZoneList[DeviceTimeZone.America_Tegucigalpa] = new DeviceTimeZoneInfo("America/Tegucigalpa","(UTC-6:00) Tegucigalpa");
            deviceTimeZoneList[DeviceTimeZone.America_Thule] = new DeviceTimeZoneInfo("America/Thule","(UTC-4:00) Thule");
            deviceTimeZoneList[DeviceTimeZone.America_Thunder_Bay] = new DeviceTimeZoneInfo("America/Thunder_Bay","(UTC-5:00) Thunder Bay");
            deviceTimeZoneList[DeviceTimeZone.America_Tijuana] = new DeviceTimeZoneInfo("America/Tijuana","(UTC-8:00) Tijuana");
            deviceTimeZoneList[DeviceTimeZone.America_Toronto] = new DeviceTimeZoneInfo("America/Toronto","(UTC-5:00) Toronto");
            deviceTimeZoneList[DeviceTimeZone.America_Tortola] = new DeviceTimeZoneInfo("America/Tortola","(UTC-4:00) Tortola");
            deviceTimeZoneList[DeviceTimeZone.America_Vancouver] = new DeviceTimeZoneInfo("America/Vancouver","(UTC-8:00) Vancouver");
            deviceTimeZoneList[DeviceTimeZone.America_Whitehorse] = new DeviceTimeZoneInfo("America/Whitehorse","(UTC-8:00) Whitehorse");
            deviceTimeZoneList[DeviceTimeZone.America_Winnipeg] = new DeviceTimeZoneInfo("America/Winnipeg","(UTC-6:00) Winnipeg");
            deviceTimeZoneList[DeviceTimeZone.America_Yakutat] = new DeviceTimeZoneInfo("America/Yakutat","(UTC-9:00) Yakutat");
            deviceTimeZoneList[DeviceTimeZone.America_Yellowknife] = new DeviceTimeZoneInfo("America/Yellowknife","(UTC-7:00) Yellowknife");
            // Antarctica entries carry a wide spread of offsets under one prefix, from "(UTC-4:00)
            // Palmer" to "(UTC+12:00) McMurdo". The enum places each among other zones with the
            // same written offset, for example Antarctica_Palmer right after America_Montserrat.
            deviceTimeZoneList[DeviceTimeZone.Antarctica_Casey] = new DeviceTimeZoneInfo("Antarctica/Casey","(UTC+8:00) Casey");
            deviceTimeZoneList[DeviceTimeZone.Antarctica_Davis] = new DeviceTimeZoneInfo("Antarctica/Davis","(UTC+7:00) Davis");
            deviceTimeZoneList[DeviceTimeZone.Antarctica_DumontDUrville] = new DeviceTimeZoneInfo("Antarctica/DumontDUrville","(UTC+10:00) DumontDUrville");
            deviceTimeZoneList[DeviceTimeZone.Antarctica_Macquarie] = new DeviceTimeZoneInfo("Antarctica/Macquarie","(UTC+11:00) Macquarie");
            deviceTimeZoneList[DeviceTimeZone.Antarctica_Mawson] = new DeviceTimeZoneInfo("Antarctica/Mawson","(UTC+5:00) Mawson");
            deviceTimeZoneList[DeviceTimeZone.Antarctica_McMurdo] = new DeviceTimeZoneInfo("Antarctica/McMurdo","(UTC+12:00) McMurdo");
            deviceTimeZoneList[DeviceTimeZone.Antarctica_Palmer] = new DeviceTimeZoneInfo("Antarctica/Palmer","(UTC-4:00) Palmer");
            deviceTimeZoneList[DeviceTimeZone.Antarctica_Rothera] = new DeviceTimeZoneInfo("Antarctica/Rothera","(UTC-3:00) Rothera");
            deviceTimeZoneList[DeviceTimeZone.Antarctica_Syowa] = new DeviceTimeZoneInfo("Antarctica/Syowa","(UTC+3:00) Syowa");
            deviceTimeZoneList[DeviceTimeZone.Antarctica_Troll] = new DeviceTimeZoneInfo("Antarctica/Troll","(UTC 0:00) Troll");
            deviceTimeZoneList[DeviceTimeZone.Antarctica_Vostok] = new DeviceTimeZoneInfo("Antarctica/Vostok","(UTC+6:00) Vostok");
            // The only key under the Arctic prefix. In the enum it sits among the +1:00 zones
            // between Europe_Ljubljana and Africa_Luanda, which shows that the enum ignores region
            // grouping.
            deviceTimeZoneList[DeviceTimeZone.Arctic_Longyearbyen] = new DeviceTimeZoneInfo("Arctic/Longyearbyen","(UTC+1:00) Longyearbyen");
            deviceTimeZoneList[DeviceTimeZone.Asia_Aden] = new DeviceTimeZoneInfo("Asia/Aden","(UTC+3:00) Aden");
            deviceTimeZoneList[DeviceTimeZone.Asia_Almaty] = new DeviceTimeZoneInfo("Asia/Almaty","(UTC+6:00) Almaty");
            deviceTimeZoneList[DeviceTimeZone.Asia_Amman] = new DeviceTimeZoneInfo("Asia/Amman","(UTC+2:00) Amman");
            deviceTimeZoneList[DeviceTimeZone.Asia_Anadyr] = new DeviceTimeZoneInfo("Asia/Anadyr","(UTC+12:00) Anadyr");
            deviceTimeZoneList[DeviceTimeZone.Asia_Aqtau] = new DeviceTimeZoneInfo("Asia/Aqtau","(UTC+5:00) Aqtau");
            deviceTimeZoneList[DeviceTimeZone.Asia_Aqtobe] = new DeviceTimeZoneInfo("Asia/Aqtobe","(UTC+5:00) Aqtobe");
            deviceTimeZoneList[DeviceTimeZone.Asia_Ashgabat] = new DeviceTimeZoneInfo("Asia/Ashgabat","(UTC+5:00) Ashgabat");
            deviceTimeZoneList[DeviceTimeZone.Asia_Baghdad] = new DeviceTimeZoneInfo("Asia/Baghdad","(UTC+3:00) Baghdad");
            deviceTimeZoneList[DeviceTimeZone.Asia_Bahrain] = new DeviceTimeZoneInfo("Asia/Bahrain","(UTC+3:00) Bahrain");
            deviceTimeZoneList[DeviceTimeZone.Asia_Baku] = new DeviceTimeZoneInfo("Asia/Baku","(UTC+4:00) Baku");
            deviceTimeZoneList[DeviceTimeZone.Asia_Bangkok] = new DeviceTimeZoneInfo("Asia/Bangkok","(UTC+7:00) Bangkok");
            deviceTimeZoneList[DeviceTimeZone.Asia_Beirut] = new DeviceTimeZoneInfo("Asia/Beirut","(UTC+2:00) Beirut");
            deviceTimeZoneList[DeviceTimeZone.Asia_Bishkek] = new DeviceTimeZoneInfo("Asia/Bishkek","(UTC+6:00) Bishkek");
            deviceTimeZoneList[DeviceTimeZone.Asia_Brunei] = new DeviceTimeZoneInfo("Asia/Brunei","(UTC+8:00) Brunei");
            deviceTimeZoneList[DeviceTimeZone.Asia_Chita] = new DeviceTimeZoneInfo("Asia/Chita","(UTC+9:00) Chita");
            deviceTimeZoneList[DeviceTimeZone.Asia_Choibalsan] = new DeviceTimeZoneInfo("Asia/Choibalsan","(UTC+8:00) Choibalsan");
            // Half-hour offset: "+5:30" is 5×60 + 30 = 330 minutes. The next label, Kolkata, has
            // the same offset.
            deviceTimeZoneList[DeviceTimeZone.Asia_Colombo] = new DeviceTimeZoneInfo("Asia/Colombo","(UTC+5:30) Colombo");
            deviceTimeZoneList[DeviceTimeZone.Asia_Damascus] = new DeviceTimeZoneInfo("Asia/Damascus","(UTC+2:00) Damascus");
            deviceTimeZoneList[DeviceTimeZone.Asia_Dhaka] = new DeviceTimeZoneInfo("Asia/Dhaka","(UTC+6:00) Dhaka");
            deviceTimeZoneList[DeviceTimeZone.Asia_Dili] = new DeviceTimeZoneInfo("Asia/Dili","(UTC+9:00) Dili");
            deviceTimeZoneList[DeviceTimeZone.Asia_Dubai] = new DeviceTimeZoneInfo("Asia/Dubai","(UTC+4:00) Dubai");
            deviceTimeZoneList[DeviceTimeZone.Asia_Dushanbe] = new DeviceTimeZoneInfo("Asia/Dushanbe","(UTC+5:00) Dushanbe");
            deviceTimeZoneList[DeviceTimeZone.Asia_Gaza] = new DeviceTimeZoneInfo("Asia/Gaza","(UTC+2:00) Gaza");
            deviceTimeZoneList[DeviceTimeZone.Asia_Hebron] = new DeviceTimeZoneInfo("Asia/Hebron","(UTC+2:00) Hebron");
            deviceTimeZoneList[DeviceTimeZone.Asia_Ho_Chi_Minh] = new DeviceTimeZoneInfo("Asia/Ho_Chi_Minh","(UTC+7:00) Ho Chi Minh");
            deviceTimeZoneList[DeviceTimeZone.Asia_Hong_Kong] = new DeviceTimeZoneInfo("Asia/Hong_Kong","(UTC+8:00) Hong Kong");
            deviceTimeZoneList[DeviceTimeZone.Asia_Hovd] = new DeviceTimeZoneInfo("Asia/Hovd","(UTC+7:00) Hovd");
            deviceTimeZoneList[DeviceTimeZone.Asia_Irkutsk] = new DeviceTimeZoneInfo("Asia/Irkutsk","(UTC+8:00) Irkutsk");
            deviceTimeZoneList[DeviceTimeZone.Asia_Jakarta] = new DeviceTimeZoneInfo("Asia/Jakarta","(UTC+7:00) Jakarta");
            deviceTimeZoneList[DeviceTimeZone.Asia_Jayapura] = new DeviceTimeZoneInfo("Asia/Jayapura","(UTC+9:00) Jayapura");
            deviceTimeZoneList[DeviceTimeZone.Asia_Jerusalem] = new DeviceTimeZoneInfo("Asia/Jerusalem","(UTC+2:00) Jerusalem");
            // Half-hour offset "+4:30", which is 270 minutes. In the enum, Asia_Kabul is the only
            // member between the +4:00 run and the +5:00 run.
            deviceTimeZoneList[DeviceTimeZone.Asia_Kabul] = new DeviceTimeZoneInfo("Asia/Kabul","(UTC+4:30) Kabul");
            deviceTimeZoneList[DeviceTimeZone.Asia_Kamchatka] = new DeviceTimeZoneInfo("Asia/Kamchatka","(UTC+12:00) Kamchatka");
            deviceTimeZoneList[DeviceTimeZone.Asia_Karachi] = new DeviceTimeZoneInfo("Asia/Karachi","(UTC+5:00) Karachi");
            // "+5:45" is 5×60 + 45 = 345 minutes. Together with Eucla (+8:45) and Chatham
            // (+12:45), these are the labels whose minutes are neither 00 nor 30, so code that
            // assumes half-hour steps would mishandle these three.
            deviceTimeZoneList[DeviceTimeZone.Asia_Kathmandu] = new DeviceTimeZoneInfo("Asia/Kathmandu","(UTC+5:45) Kathmandu");
            deviceTimeZoneList[DeviceTimeZone.Asia_Khandyga] = new DeviceTimeZoneInfo("Asia/Khandyga","(UTC+9:00) Khandyga");
            deviceTimeZoneList[DeviceTimeZone.Asia_Kolkata] = new DeviceTimeZoneInfo("Asia/Kolkata","(UTC+5:30) Kolkata");
            deviceTimeZoneList[DeviceTimeZone.Asia_Krasnoyarsk] = new DeviceTimeZoneInfo("Asia/Krasnoyarsk","(UTC+7:00) Krasnoyarsk");
            deviceTimeZoneList[DeviceTimeZone.Asia_Kuala_Lumpur] = new DeviceTimeZoneInfo("Asia/Kuala_Lumpur","(UTC+8:00) Kuala Lumpur");
            deviceTimeZoneList[DeviceTimeZone.Asia_Kuching] = new DeviceTimeZoneInfo("Asia/Kuching","(UTC+9:00) Kuching");
            deviceTimeZoneList[DeviceTimeZone.Asia_Kuwait] = new DeviceTimeZoneInfo("Asia/Kuwait","(UTC+3:00) Kuwait");
            deviceTimeZoneList[DeviceTimeZone.Asia_Macau] = new DeviceTimeZoneInfo("Asia/Macau","(UTC+8:00) Macau");
            deviceTimeZoneList[DeviceTimeZone.Asia_Magadan] = new DeviceTimeZoneInfo("Asia/Magadan","(UTC+10:00) Magadan");
            deviceTimeZoneList[DeviceTimeZone.Asia_Makassar] = new DeviceTimeZoneInfo("Asia/Makassar","(UTC+8:00) Makassar");
            deviceTimeZoneList[DeviceTimeZone.Asia_Manila] = new DeviceTimeZoneInfo("Asia/Manila","(UTC+8:00) Manila");
            deviceTimeZoneList[DeviceTimeZone.Asia_Muscat] = new DeviceTimeZoneInfo("Asia/Muscat","(UTC+4:00) Muscat");
            deviceTimeZoneList[DeviceTimeZone.Asia_Nicosia] = new DeviceTimeZoneInfo("Asia/Nicosia","(UTC+2:00) Nicosia");
            deviceTimeZoneList[DeviceTimeZone.Asia_Novokuznetsk] = new DeviceTimeZoneInfo("Asia/Novokuznetsk","(UTC+7:00) Novokuznetsk");
            deviceTimeZoneList[DeviceTimeZone.Asia_Novosibirsk] = new DeviceTimeZoneInfo("Asia/Novosibirsk","(UTC+6:00) Novosibirsk");
            deviceTimeZoneList[DeviceTimeZone.Asia_Omsk] = new DeviceTimeZoneInfo("Asia/Omsk","(UTC+6:00) Omsk");
            deviceTimeZoneList[DeviceTimeZone.Asia_Oral] = new DeviceTimeZoneInfo("Asia/Oral","(UTC+5:00) Oral");
            deviceTimeZoneList[DeviceTimeZone.Asia_Phnom_Penh] = new DeviceTimeZoneInfo("Asia/Phnom_Penh","(UTC+7:00) Phnom Penh");
            deviceTimeZoneList[DeviceTimeZone.Asia_Pontianak] = new DeviceTimeZoneInfo("Asia/Pontianak","(UTC+7:00) Pontianak");
            // "+8:30" is 510 minutes. In the enum this member comes after the +8:00 run and before
            // Australia_Eucla at +8:45.
            deviceTimeZoneList[DeviceTimeZone.Asia_Pyongyang] = new DeviceTimeZoneInfo("Asia/Pyongyang","(UTC+8:30) Pyongyang");
            deviceTimeZoneList[DeviceTimeZone.Asia_Qatar] = new DeviceTimeZoneInfo("Asia/Qatar","(UTC+3:00) Qatar");
            deviceTimeZoneList[DeviceTimeZone.Asia_Qyzylorda] = new DeviceTimeZoneInfo("Asia/Qyzylorda","(UTC+6:00) Qyzylorda");
            deviceTimeZoneList[DeviceTimeZone.Asia_Rangoon] = new DeviceTimeZoneInfo("Asia/Rangoon","(UTC+6:30) Rangoon");
            deviceTimeZoneList[DeviceTimeZone.Asia_Riyadh] = new DeviceTimeZoneInfo("Asia/Riyadh","(UTC+3:00) Riyadh");
            deviceTimeZoneList[DeviceTimeZone.Asia_Sakhalin] = new DeviceTimeZoneInfo("Asia/Sakhalin","(UTC+11:00) Sakhalin");
            deviceTimeZoneList[DeviceTimeZone.Asia_Samarkand] = new DeviceTimeZoneInfo("Asia/Samarkand","(UTC+5:00) Samarkand");
            deviceTimeZoneList[DeviceTimeZone.Asia_Seoul] = new DeviceTimeZoneInfo("Asia/Seoul","(UTC+9:00) Seoul");
            deviceTimeZoneList[DeviceTimeZone.Asia_Shanghai] = new DeviceTimeZoneInfo("Asia/Shanghai","(UTC+8:00) Shanghai");
            deviceTimeZoneList[DeviceTimeZone.Asia_Singapore] = new DeviceTimeZoneInfo("Asia/Singapore","(UTC+8:00) Singapore");
            deviceTimeZoneList[DeviceTimeZone.Asia_Srednekolymsk] = new DeviceTimeZoneInfo("Asia/Srednekolymsk","(UTC+11:00) Srednekolymsk");
            deviceTimeZoneList[DeviceTimeZone.Asia_Taipei] = new DeviceTimeZoneInfo("Asia/Taipei","(UTC+8:00) Taipei");
            deviceTimeZoneList[DeviceTimeZone.Asia_Tashkent] = new DeviceTimeZoneInfo("Asia/Tashkent","(UTC+5:00) Tashkent");
            deviceTimeZoneList[DeviceTimeZone.Asia_Tbilisi] = new DeviceTimeZoneInfo("Asia/Tbilisi","(UTC+4:00) Tbilisi");
            // "+3:30" is 210 minutes. In the enum, Asia_Tehran sits alone between the +3:00 run
            // and the +4:00 run.
            deviceTimeZoneList[DeviceTimeZone.Asia_Tehran] = new DeviceTimeZoneInfo("Asia/Tehran","(UTC+3:30) Tehran");
            deviceTimeZoneList[DeviceTimeZone.Asia_Thimphu] = new DeviceTimeZoneInfo("Asia/Thimphu","(UTC+6:00) Thimphu");
            deviceTimeZoneList[DeviceTimeZone.Asia_Tokyo] = new DeviceTimeZoneInfo("Asia/Tokyo","(UTC+9:00) Tokyo");
            deviceTimeZoneList[DeviceTimeZone.Asia_Ulaanbaatar] = new DeviceTimeZoneInfo("Asia/Ulaanbaatar","(UTC+8:00) Ulaanbaatar");
            deviceTimeZoneList[DeviceTimeZone.Asia_Urumqi] = new DeviceTimeZoneInfo("Asia/Urumqi","(UTC+6:00) Urumqi");
            // The identifier "Asia/Ust-Nera" and the label keep the hyphen, while the enum name
            // Asia_Ust_Nera replaces it with an underscore.
            deviceTimeZoneList[DeviceTimeZone.Asia_Ust_Nera] = new DeviceTimeZoneInfo("Asia/Ust-Nera","(UTC+10:00) Ust-Nera");
            deviceTimeZoneList[DeviceTimeZone.Asia_Vientiane] = new DeviceTimeZoneInfo("Asia/Vientiane","(UTC+7:00) Vientiane");
            deviceTimeZoneList[DeviceTimeZone.Asia_Vladivostok] = new DeviceTimeZoneInfo("Asia/Vladivostok","(UTC+10:00) Vladivostok");
            deviceTimeZoneList[DeviceTimeZone.Asia_Yakutsk] = new DeviceTimeZoneInfo("Asia/Yakutsk","(UTC+9:00) Yakutsk");
            deviceTimeZoneList[DeviceTimeZone.Asia_Yekaterinburg] = new DeviceTimeZoneInfo("Asia/Yekaterinburg","(UTC+5:00) Yekaterinburg");
            deviceTimeZoneList[DeviceTimeZone.Asia_Yerevan] = new DeviceTimeZoneInfo("Asia/Yerevan","(UTC+4:00) Yerevan");
            // Atlantic entries range from "(UTC-4:00) Bermuda" to "(UTC 0:00)", so this prefix too
            // mixes offsets. Atlantic_Bermuda is placed among the America -4:00 members in the
            // enum.
            deviceTimeZoneList[DeviceTimeZone.Atlantic_Azores] = new DeviceTimeZoneInfo("Atlantic/Azores","(UTC-1:00) Azores");
            deviceTimeZoneList[DeviceTimeZone.Atlantic_Bermuda] = new DeviceTimeZoneInfo("Atlantic/Bermuda","(UTC-4:00) Bermuda");
            // A zero offset uses a space instead of a sign: "(UTC 0:00) Canary". Code that reads
            // the character after "UTC" as the sign must treat ' ' as zero, or it will reject or
            // misread this label and each other 0:00 label.
            deviceTimeZoneList[DeviceTimeZone.Atlantic_Canary] = new DeviceTimeZoneInfo("Atlantic/Canary","(UTC 0:00) Canary");
            deviceTimeZoneList[DeviceTimeZone.Atlantic_Cape_Verde] = new DeviceTimeZoneInfo("Atlantic/Cape_Verde","(UTC-1:00) Cape Verde");
            deviceTimeZoneList[DeviceTimeZone.Atlantic_Faroe] = new DeviceTimeZoneInfo("Atlantic/Faroe","(UTC 0:00) Faroe");
            deviceTimeZoneList[DeviceTimeZone.Atlantic_Madeira] = new DeviceTimeZoneInfo("Atlantic/Madeira","(UTC 0:00) Madeira");
            deviceTimeZoneList[DeviceTimeZone.Atlantic_Reykjavik] = new DeviceTimeZoneInfo("Atlantic/Reykjavik","(UTC 0:00) Reykjavik");
            deviceTimeZoneList[DeviceTimeZone.Atlantic_South_Georgia] = new DeviceTimeZoneInfo("Atlantic/South_Georgia","(UTC-2:00) South Georgia");
            deviceTimeZoneList[DeviceTimeZone.Atlantic_St_Helena] = new DeviceTimeZoneInfo("Atlantic/St_Helena","(UTC 0:00) St Helena");
            deviceTimeZoneList[DeviceTimeZone.Atlantic_Stanley] = new DeviceTimeZoneInfo("Atlantic/Stanley","(UTC-3:00) Stanley");
            // The Australia group mixes whole-hour and fractional offsets: "+9:30" here, "+8:45"
            // at Eucla and "+10:30" at Lord Howe. The labels are the only place these values
            // appear.
            deviceTimeZoneList[DeviceTimeZone.Australia_Adelaide] = new DeviceTimeZoneInfo("Australia/Adelaide","(UTC+9:30) Adelaide");
            deviceTimeZoneList[DeviceTimeZone.Australia_Brisbane] = new DeviceTimeZoneInfo("Australia/Brisbane","(UTC+10:00) Brisbane");
            deviceTimeZoneList[DeviceTimeZone.Australia_Broken_Hill] = new DeviceTimeZoneInfo("Australia/Broken_Hill","(UTC+9:30) Broken Hill");
            deviceTimeZoneList[DeviceTimeZone.Australia_Currie] = new DeviceTimeZoneInfo("Australia/Currie","(UTC+10:00) Currie");
            deviceTimeZoneList[DeviceTimeZone.Australia_Darwin] = new DeviceTimeZoneInfo("Australia/Darwin","(UTC+9:30) Darwin");
            // "+8:45" is 8×60 + 45 = 525 minutes. In the enum, Australia_Eucla comes right after
            // Asia_Pyongyang (+8:30) and before the +9:00 run.
            deviceTimeZoneList[DeviceTimeZone.Australia_Eucla] = new DeviceTimeZoneInfo("Australia/Eucla","(UTC+8:45) Eucla");
            deviceTimeZoneList[DeviceTimeZone.Australia_Hobart] = new DeviceTimeZoneInfo("Australia/Hobart","(UTC+10:00) Hobart");
            deviceTimeZoneList[DeviceTimeZone.Australia_Lindeman] = new DeviceTimeZoneInfo("Australia/Lindeman","(UTC+10:00) Lindeman");
            // "+10:30" is 630 minutes. In the enum, Australia_Lord_Howe is the only member between
            // the +10:00 run and the +11:00 run.
            deviceTimeZoneList[DeviceTimeZone.Australia_Lord_Howe] = new DeviceTimeZoneInfo("Australia/Lord_Howe","(UTC+10:30) Lord Howe");
            deviceTimeZoneList[DeviceTimeZone.Australia_Melbourne] = new DeviceTimeZoneInfo("Australia/Melbourne","(UTC+10:00) Melbourne");
            deviceTimeZoneList[DeviceTimeZone.Australia_Perth] = new DeviceTimeZoneInfo("Australia/Perth","(UTC+8:00) Perth");
            deviceTimeZoneList[DeviceTimeZone.Australia_Sydney] = new DeviceTimeZoneInfo("Australia/Sydney","(UTC+10:00) Sydney");
            // Europe group. Most of its labels read +1:00 or +2:00, with some +0:00, +3:00 and
            // +4:00 entries further down, so a region prefix still doesn't give the offset.
            deviceTimeZoneList[DeviceTimeZone.Europe_Amsterdam] = new DeviceTimeZoneInfo("Europe/Amsterdam","(UTC+1:00) Amsterdam");
            deviceTimeZoneList[DeviceTimeZone.Europe_Andorra] = new DeviceTimeZoneInfo("Europe/Andorra","(UTC+1:00) Andorra");
            deviceTimeZoneList[DeviceTimeZone.Europe_Athens] = new DeviceTimeZoneInfo("Europe/Athens","(UTC+2:00) Athens");
            deviceTimeZoneList[DeviceTimeZone.Europe_Belgrade] = new DeviceTimeZoneInfo("Europe/Belgrade","(UTC+1:00) Belgrade");
            deviceTimeZoneList[DeviceTimeZone.Europe_Berlin] = new DeviceTimeZoneInfo("Europe/Berlin","(UTC+1:00) Berlin");
            deviceTimeZoneList[DeviceTimeZone.Europe_Bratislava] = new DeviceTimeZoneInfo("Europe/Bratislava","(UTC+1:00) Bratislava");
            deviceTimeZoneList[DeviceTimeZone.Europe_Brussels] = new DeviceTimeZoneInfo("Europe/Brussels","(UTC+1:00) Brussels");
            deviceTimeZoneList[DeviceTimeZone.Europe_Bucharest] = new DeviceTimeZoneInfo("Europe/Bucharest","(UTC+2:00) Bucharest");
            deviceTimeZoneList[DeviceTimeZone.Europe_Budapest] = new DeviceTimeZoneInfo("Europe/Budapest","(UTC+1:00) Budapest");
            deviceTimeZoneList[DeviceTimeZone.Europe_Busingen] = new DeviceTimeZoneInfo("Europe/Busingen","(UTC+1:00) Busingen");
            deviceTimeZoneList[DeviceTimeZone.Europe_Chisinau] = new DeviceTimeZoneInfo("Europe/Chisinau","(UTC+2:00) Chisinau");
            deviceTimeZoneList[DeviceTimeZone.Europe_Copenhagen] = new DeviceTimeZoneInfo("Europe/Copenhagen","(UTC+1:00) Copenhagen");
            deviceTimeZoneList[DeviceTimeZone.Europe_Dublin] = new DeviceTimeZoneInfo("Europe/Dublin","(UTC 0:00) Dublin");
            deviceTimeZoneList[DeviceTimeZone.Europe_Gibraltar] = new DeviceTimeZoneInfo("Europe/Gibraltar","(UTC+1:00) Gibraltar");
            deviceTimeZoneList[DeviceTimeZone.Europe_Guernsey] = new DeviceTimeZoneInfo("Europe/Guernsey","(UTC 0:00) Guernsey");
            deviceTimeZoneList[DeviceTimeZone.Europe_Helsinki] = new DeviceTimeZoneInfo("Europe/Helsinki","(UTC+2:00) Helsinki");
            deviceTimeZoneList[DeviceTimeZone.Europe_Isle_of_Man] = new DeviceTimeZoneInfo("Europe/Isle_of_Man","(UTC 0:00) Isle of Man");
            deviceTimeZoneList[DeviceTimeZone.Europe_Istanbul] = new DeviceTimeZoneInfo("Europe/Istanbul","(UTC+2:00) Istanbul");
            deviceTimeZoneList[DeviceTimeZone.Europe_Jersey] = new DeviceTimeZoneInfo("Europe/Jersey","(UTC 0:00) Jersey");
            deviceTimeZoneList[DeviceTimeZone.Europe_Kaliningrad] = new DeviceTimeZoneInfo("Europe/Kaliningrad","(UTC+2:00) Kaliningrad");
            deviceTimeZoneList[DeviceTimeZone.Europe_Kiev] = new DeviceTimeZoneInfo("Europe/Kiev","(UTC+2:00) Kiev");
            deviceTimeZoneList[DeviceTimeZone.Europe_Lisbon] = new DeviceTimeZoneInfo("Europe/Lisbon","(UTC 0:00) Lisbon");
            deviceTimeZoneList[DeviceTimeZone.Europe_Ljubljana] = new DeviceTimeZoneInfo("Europe/Ljubljana","(UTC+1:00) Ljubljana");
            deviceTimeZoneList[DeviceTimeZone.Europe_London] = new DeviceTimeZoneInfo("Europe/London","(UTC 0:00) London");
            deviceTimeZoneList[DeviceTimeZone.Europe_Luxembourg] = new DeviceTimeZoneInfo("Europe/Luxembourg","(UTC+1:00) Luxembourg");
            deviceTimeZoneList[DeviceTimeZone.Europe_Madrid] = new DeviceTimeZoneInfo("Europe/Madrid","(UTC+1:00) Madrid");
            deviceTimeZoneList[DeviceTimeZone.Europe_Malta] = new DeviceTimeZoneInfo("Europe/Malta","(UTC+1:00) Malta");
            deviceTimeZoneList[DeviceTimeZone.Europe_Mariehamn] = new DeviceTimeZoneInfo("Europe/Mariehamn","(UTC+2:00) Mariehamn");
            deviceTimeZoneList[DeviceTimeZone.Europe_Minsk] = new DeviceTimeZoneInfo("Europe/Minsk","(UTC+3:00) Minsk");
            deviceTimeZoneList[DeviceTimeZone.Europe_Monaco] = new DeviceTimeZoneInfo("Europe/Monaco","(UTC+1:00) Monaco");
            deviceTimeZoneList[DeviceTimeZone.Europe_Moscow] = new DeviceTimeZoneInfo("Europe/Moscow","(UTC+3:00) Moscow");
            deviceTimeZoneList[DeviceTimeZone.Europe_Oslo] = new DeviceTimeZoneInfo("Europe/Oslo","(UTC+1:00) Oslo");
            deviceTimeZoneList[DeviceTimeZone.Europe_Paris] = new DeviceTimeZoneInfo("Europe/Paris","(UTC+1:00) Paris");
            deviceTimeZoneList[DeviceTimeZone.Europe_Podgorica] = new DeviceTimeZoneInfo("Europe/Podgorica","(UTC+1:00) Podgorica");
            deviceTimeZoneList[DeviceTimeZone.Europe_Prague] = new DeviceTimeZoneInfo("Europe/Prague","(UTC+1:00) Prague");
            deviceTimeZoneList[DeviceTimeZone.Europe_Riga] = new DeviceTimeZoneInfo("Europe/Riga","(UTC+2:00) Riga");
            deviceTimeZoneList[DeviceTimeZone.Europe_Rome] = new DeviceTimeZoneInfo("Europe/Rome","(UTC+1:00) Rome");
            // Under the Europe prefix but labelled +4:00, so in the enum Europe_Samara sits among
            // Asian and Indian +4:00 zones, between Indian_Reunion and Asia_Tbilisi.
            deviceTimeZoneList[DeviceTimeZone.Europe_Samara] = new DeviceTimeZoneInfo("Europe/Samara","(UTC+4:00) Samara");
            deviceTimeZoneList[DeviceTimeZone.Europe_San_Marino] = new DeviceTimeZoneInfo("Europe/San_Marino","(UTC+1:00) San Marino");
            deviceTimeZoneList[DeviceTimeZone.Europe_Sarajevo] = new DeviceTimeZoneInfo("Europe/Sarajevo","(UTC+1:00) Sarajevo");
            deviceTimeZoneList[DeviceTimeZone.Europe_Simferopol] = new DeviceTimeZoneInfo("Europe/Simferopol","(UTC+3:00) Simferopol");
            deviceTimeZoneList[DeviceTimeZone.Europe_Skopjel] = new DeviceTimeZoneInfo("Europe/Skopje","(UTC+1:00) Skopjel");
            deviceTimeZoneList[DeviceTimeZone.Europe_Sofia] = new DeviceTimeZoneInfo("Europe/Sofia","(UTC+2:00) Sofia");
            deviceTimeZoneList[DeviceTimeZone.Europe_Stockholm] = new DeviceTimeZoneInfo("Europe/Stockholm","(UTC+1:00) Stockholm");
            deviceTimeZoneList[DeviceTimeZone.Europe_Tallinn] = new DeviceTimeZoneInfo("Europe/Tallinn","(UTC+2:00) Tallinn");
            deviceTimeZoneList[DeviceTimeZone.Europe_Tirane] = new DeviceTimeZoneInfo("Europe/Tirane","(UTC+1:00) Tirane");
            deviceTimeZoneList[DeviceTimeZone.Europe_Uzhgorod] = new DeviceTimeZoneInfo("Europe/Uzhgorod","(UTC+2:00) Uzhgorod");
            deviceTimeZoneList[DeviceTimeZone.Europe_Vaduz] = new DeviceTimeZoneInfo("Europe/Vaduz","(UTC+1:00) Vaduz");
            deviceTimeZoneList[DeviceTimeZone.Europe_Vatican] = new DeviceTimeZoneInfo("Europe/Vatican","(UTC+1:00) Vatican");
            deviceTimeZoneList[DeviceTimeZone.Europe_Vienna] = new DeviceTimeZoneInfo("Europe/Vienna","(UTC+1:00) Vienna");
            deviceTimeZoneList[DeviceTimeZone.Europe_Vilnius] = new DeviceTimeZoneInfo("Europe/Vilnius","(UTC+2:00) Vilnius");
            deviceTimeZoneList[DeviceTimeZone.Europe_Volgograd] = new DeviceTimeZoneInfo("Europe/Volgograd","(UTC+3:00) Volgograd");
            deviceTimeZoneList[DeviceTimeZone.Europe_Warsaw] = new DeviceTimeZoneInfo("Europe/Warsaw","(UTC+1:00) Warsaw");
            deviceTimeZoneList[DeviceTimeZone.Europe_Zagreb] = new DeviceTimeZoneInfo("Europe/Zagreb","(UTC+1:00) Zagreb");
            deviceTimeZoneList[DeviceTimeZone.Europe_Zaporozhye] = new DeviceTimeZoneInfo("Europe/Zaporozhye","(UTC+2:00) Zaporozhye");
            deviceTimeZoneList[DeviceTimeZone.Europe_Zurich] = new DeviceTimeZoneInfo("Europe/Zurich","(UTC+1:00) Zurich");
            // Indian Ocean entries range from +3:00 here to "+7:00" at Christmas. The enum
            // scatters them by offset rather than keeping them together.
            deviceTimeZoneList[DeviceTimeZone.Indian_Antananarivo] = new DeviceTimeZoneInfo("Indian/Antananarivo","(UTC+3:00) Antananarivo");
            deviceTimeZoneList[DeviceTimeZone.Indian_Chagos] = new DeviceTimeZoneInfo("Indian/Chagos","(UTC+6:00) Chagos");
            deviceTimeZoneList[DeviceTimeZone.Indian_Christmas] = new DeviceTimeZoneInfo("Indian/Christmas","(UTC+7:00) Christmas");
            deviceTimeZoneList[DeviceTimeZone.Indian_Cocos] = new DeviceTimeZoneInfo("Indian/Cocos","(UTC+6:30) Cocos");
            deviceTimeZoneList[DeviceTimeZone.Indian_Comoro] = new DeviceTimeZoneInfo("Indian/Comoro","(UTC+3:00) Comoro");
            deviceTimeZoneList[DeviceTimeZone.Indian_Kerguelen] = new DeviceTimeZoneInfo("Indian/Kerguelen","(UTC+5:00) Kerguelen");
            deviceTimeZoneList[DeviceTimeZone.Indian_Mahe] = new DeviceTimeZoneInfo("Indian/Mahe","(UTC+4:00) Mahe");
            deviceTimeZoneList[DeviceTimeZone.Indian_Maldives] = new DeviceTimeZoneInfo("Indian/Maldives","(UTC+5:00) Maldives");
            deviceTimeZoneList[DeviceTimeZone.Indian_Mauritius] = new DeviceTimeZoneInfo("Indian/Mauritius","(UTC+4:00) Mauritius");
            deviceTimeZoneList[DeviceTimeZone.Indian_Mayotte] = new DeviceTimeZoneInfo("Indian/Mayotte","(UTC+3:00) Mayotte");
            deviceTimeZoneList[DeviceTimeZone.Indian_Reunion] = new DeviceTimeZoneInfo("Indian/Reunion","(UTC+4:00) Reunion");
            // The Pacific group spans both ends of the offset range, from "(UTC-11:00) Midway" to
            // "(UTC+14:00) Kiritimati". A range check on parsed label offsets needs at least
            // -11:00 to +14:00 to accept all the labels stored here.
            deviceTimeZoneList[DeviceTimeZone.Pacific_Apia] = new DeviceTimeZoneInfo("Pacific/Apia","(UTC+13:00) Apia");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Auckland] = new DeviceTimeZoneInfo("Pacific/Auckland","(UTC+12:00) Auckland");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Bougainville] = new DeviceTimeZoneInfo("Pacific/Bougainville","(UTC+11:00) Bougainville");
            // "+12:45" is 12×60 + 45 = 765 minutes. This is the largest offset here whose minutes
            // aren't zero.
            deviceTimeZoneList[DeviceTimeZone.Pacific_Chatham] = new DeviceTimeZoneInfo("Pacific/Chatham","(UTC+12:45) Chatham");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Chuuk] = new DeviceTimeZoneInfo("Pacific/Chuuk","(UTC+10:00) Chuuk");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Easter] = new DeviceTimeZoneInfo("Pacific/Easter","(UTC-6:00) Easter");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Efate] = new DeviceTimeZoneInfo("Pacific/Efate","(UTC+11:00) Efate");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Enderbury] = new DeviceTimeZoneInfo("Pacific/Enderbury","(UTC+13:00) Enderbury");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Fakaofo] = new DeviceTimeZoneInfo("Pacific/Fakaofo","(UTC+13:00) Fakaofo");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Fiji] = new DeviceTimeZoneInfo("Pacific/Fiji","(UTC+12:00) Fiji");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Funafuti] = new DeviceTimeZoneInfo("Pacific/Funafuti","(UTC+12:00) Funafuti");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Galapagos] = new DeviceTimeZoneInfo("Pacific/Galapagos","(UTC-6:00) Galapagos");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Gambier] = new DeviceTimeZoneInfo("Pacific/Gambier","(UTC-9:00) Gambier");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Guadalcanal] = new DeviceTimeZoneInfo("Pacific/Guadalcanal","(UTC+11:00) Guadalcanal");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Guam] = new DeviceTimeZoneInfo("Pacific/Guam","(UTC+10:00) Guam");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Honolulu] = new DeviceTimeZoneInfo("Pacific/Honolulu","(UTC-10:00) Honolulu");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Johnston] = new DeviceTimeZoneInfo("Pacific/Johnston","(UTC-10:00) Johnston");
            // The highest written offset in the table, +14:00, which is 840 minutes. Its enum
            // member is the last one declared.
            deviceTimeZoneList[DeviceTimeZone.Pacific_Kiritimati] = new DeviceTimeZoneInfo("Pacific/Kiritimati","(UTC+14:00) Kiritimati");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Kosrae] = new DeviceTimeZoneInfo("Pacific/Kosrae","(UTC+11:00) Kosrae");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Kwajalein] = new DeviceTimeZoneInfo("Pacific/Kwajalein","(UTC+12:00) Kwajalein");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Majuro] = new DeviceTimeZoneInfo("Pacific/Majuro","(UTC+12:00) Majuro");
            // A negative offset with minutes: "-9:30" is -(9×60 + 30) = -570 minutes. The minus
            // applies to the 30 as well.
            deviceTimeZoneList[DeviceTimeZone.Pacific_Marquesas] = new DeviceTimeZoneInfo("Pacific/Marquesas","(UTC-9:30) Marquesas");
            // The lowest written offset in the table, -11:00, which is -660 minutes. Its enum
            // member is the first one after Unknown.
            deviceTimeZoneList[DeviceTimeZone.Pacific_Midway] = new DeviceTimeZoneInfo("Pacific/Midway","(UTC-11:00) Midway");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Nauru] = new DeviceTimeZoneInfo("Pacific/Nauru","(UTC+12:00) Nauru");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Niue] = new DeviceTimeZoneInfo("Pacific/Niue","(UTC-11:00) Niue");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Norfolk] = new DeviceTimeZoneInfo("Pacific/Norfolk","(UTC+11:00) Norfolk");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Noumea] = new DeviceTimeZoneInfo("Pacific/Noumea","(UTC+11:00) Noumea");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Pago_Pago] = new DeviceTimeZoneInfo("Pacific/Pago_Pago","(UTC-11:00) Pago Pago");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Palau] = new DeviceTimeZoneInfo("Pacific/Palau","(UTC+9:00) Palau");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Pitcairn] = new DeviceTimeZoneInfo("Pacific/Pitcairn","(UTC-8:00) Pitcairn");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Pohnpei] = new DeviceTimeZoneInfo("Pacific/Pohnpei","(UTC+11:00) Pohnpei");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Port_Moresby] = new DeviceTimeZoneInfo("Pacific/Port_Moresby","(UTC+10:00) Port Moresby");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Rarotonga] = new DeviceTimeZoneInfo("Pacific/Rarotonga","(UTC-10:00) Rarotonga");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Saipan] = new DeviceTimeZoneInfo("Pacific/Saipan","(UTC+10:00) Saipan");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Tahiti] = new DeviceTimeZoneInfo("Pacific/Tahiti","(UTC-10:00) Tahiti");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Tarawa] = new DeviceTimeZoneInfo("Pacific/Tarawa","(UTC+12:00) Tarawa");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Tongatapu] = new DeviceTimeZoneInfo("Pacific/Tongatapu","(UTC+13:00) Tongatapu");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Wake] = new DeviceTimeZoneInfo("Pacific/Wake","(UTC+12:00) Wake");
            deviceTimeZoneList[DeviceTimeZone.Pacific_Wallis] = new DeviceTimeZoneInfo("Pacific/Wallis","(UTC+12:00) Wallis");
            // Stored last. Its identifier is the bare "UTC" with no slash, so code that splits
            // TimeZone on '/' to get a region gets a single part here. The same is true for
            // Unknown's "n/a".
            deviceTimeZoneList[DeviceTimeZone.UTC] = new DeviceTimeZoneInfo("UTC","(UTC 0:00) UTC");
        }

        /// <summary>
        /// Keys of the table, nested here and so named DeviceTimeZones.DeviceTimeZone from outside.
        /// There are 418 members, Unknown included. No member has an explicit value, so they are
        /// numbered 0, 1, 2, … in declaration order. Inserting, removing or moving a member
        /// renumbers everything after it, so any integer form of these values kept outside the
        /// process would then name a different zone. Appending at the end keeps the existing
        /// numbers.
        /// </summary>
        public enum DeviceTimeZone
        {
            /// <summary>
            /// Value 0, and so the default: a new DeviceTimeZone field or array element starts as
            /// Unknown, which the table maps to "n/a".
            /// </summary>
            Unknown,
            /// <summary>
            /// After Unknown, the members run in non-decreasing order of the offset written in
            /// their labels, starting at -11:00. Pacific_Midway (1), Pacific_Niue (2) and
            /// Pacific_Pago_Pago (3) are the -11:00 zones, and America_Adak (4) opens the -10:00
            /// run. Comparing two members with &lt; therefore compares their written offsets, with
            /// ties among zones of equal offset.
            /// </summary>
            Pacific_Midway,
            Pacific_Niue,
            Pacific_Pago_Pago,
            America_Adak,
            Pacific_Honolulu,
            Pacific_Johnston,
            Pacific_Rarotonga,
            Pacific_Tahiti,
            /// <summary>
            /// Value 9. The -9:30 zone sits between the -10:00 run and the -9:00 run, so fractional
            /// zones are placed by their full offset, not by the hour alone.
            /// </summary>
            Pacific_Marquesas,
            America_Anchorage,
            Pacific_Gambier,
            America_Juneau,
            America_Metlakatla,
            America_Nome,
            America_Sitka,
            America_Yakutat,
            America_Dawson,
            /// <summary>
            /// Value 18, inside the -8:00 run that starts at America_Dawson (17). Members with the
            /// same offset are adjacent, so a range of values picks out one offset.
            /// </summary>
            America_Los_Angeles,
            Pacific_Pitcairn,
            America_Tijuana,
            America_Vancouver,
            America_Whitehorse,
            America_Boise,
            America_Cambridge_Bay,
            America_Chihuahua,
            America_Creston,
            America_Dawson_Creek,
            America_Denver,
            America_Edmonton,
            America_Fort_Nelson,
            America_Hermosillo,
            America_Inuvik,
            America_Mazatlan,
            America_Ojinaga,
            America_Phoenix,
            America_Yellowknife,
            America_Bahia_Banderas,
            America_Belize,
            America_North_Dakota_Beulah,
            America_North_Dakota_Center,
            America_Chicago,
            America_Costa_Rica,
            Pacific_Easter,
            America_El_Salvador,
            Pacific_Galapagos,
            America_Guatemala,
            America_Indiana_Knox,
            America_Managua,
            America_Matamoros,
            America_Menominee,
            America_Merida,
            America_Mexico_City,
            America_Monterrey,
            America_North_Dakota_New_Salem,
            America_Rainy_River,
            America_Rankin_Inlet,
            America_Regina,
            America_Resolute,
            America_Swift_Current,
            America_Tegucigalpa,
            America_Indiana_Tell_City,
            America_Winnipeg,
            America_Atikokan,
            America_Bogota,
            America_Cancun,
            America_Cayman,
            America_Detroit,
            America_Eirunepe,
            America_Guayaquil,
            America_Havana,
            America_Indiana_Indianapolis,
            America_Iqaluit,
            America_Jamaica,
            America_Lima,
            America_Kentucky_Louisville,
            America_Indiana_Marengo,
            America_Kentucky_Monticello,
            America_Nassau,
            /// <summary>
            /// Value 79, in the -5:00 run. As with every member, its number depends only on its
            /// position in this list.
            /// </summary>
            America_New_York,
            America_Nipigon,
            America_Panama,
            America_Pangnirtung,
            America_Indiana_Petersburg,
            America_Port_au_Prince,
            America_Rio_Branco,
            America_Thunder_Bay,
            America_Toronto,
            America_Indiana_Vevay,
            America_Indiana_Vincennes,
            America_Indiana_Winamac,
            /// <summary>
            /// Value 91 and the first of the -4:00 run, placed before America_Anguilla. Order
            /// within one offset isn't strictly alphabetical, so only the offset order can be
            /// relied on.
            /// </summary>
            America_Caracas,
            America_Anguilla,
            America_Antigua,
            America_Aruba,
            America_Asuncion,
            America_Barbados,
            Atlantic_Bermuda,
            America_Blanc_Sablon,
            America_Boa_Vista,
            America_Campo_Grande,
            America_Cuiaba,
            America_Curacao,
            America_Dominica,
            America_Glace_Bay,
            America_Goose_Bay,
            America_Grand_Turk,
            America_Grenada,
            America_Guadeloupe,
            America_Guyana,
            America_Halifax,
            America_Kralendijk,
            America_La_Paz,
            America_Lower_Princes,
            America_Manaus,
            America_Marigot,
            America_Martinique,
            America_Moncton,
            America_Montserrat,
            Antarctica_Palmer,
            America_Port_of_Spain,
            America_Porto_Velho,
            America_Puerto_Rico,
            America_Santiago,
            America_Santo_Domingo,
            America_St_Barthelemy,
            America_St_Kitts,
            America_St_Lucia,
            America_St_Thomas,
            America_St_Vincent,
            America_Thule,
            America_Tortola,
            /// <summary>
            /// Value 132, the only -3:30 member, sitting alone between the -4:00 run and the -3:00
            /// run.
            /// </summary>
            America_St_Johns,
            America_Araguaina,
            America_Bahia,
            America_Belem,
            America_Argentina_Buenos_Aires,
            America_Argentina_Catamarca,
            America_Cayenne,
            America_Argentina_Cordoba,
            America_Fortaleza,
            America_Godthab,
            America_Argentina_Jujuy,
            America_Argentina_La_Rioja,
            America_Argentina_Mendoza,
            America_Miquelon,
            America_Montevideo,
            America_Paramaribo,
            America_Recife,
            America_Argentina_Rio_Gallegos,
            Antarctica_Rothera,
            America_Argentina_Salta,
            America_Argentina_San_Juan,
            America_Argentina_San_Luis,
            America_Santarem,
            America_Sao_Paulo,
            Atlantic_Stanley,
            America_Argentina_Tucuman,
            America_Argentina_Ushuaia,
            America_Noronha,
            Atlantic_South_Georgia,
            Atlantic_Azores,
            Atlantic_Cape_Verde,
            /// <summary>
            /// Last of the three -1:00 members. It carries the America prefix but follows the
            /// Atlantic ones because ordering is by offset.
            /// </summary>
            America_Scoresbysund,
            /// <summary>
            /// Value 164 and the first of the 0:00 run, which runs through UTC at 192.
            /// </summary>
            Africa_Abidjan,
            Africa_Accra,
            Africa_Bamako,
            Africa_Banjul,
            Africa_Bissau,
            Atlantic_Canary,
            Africa_Casablanca,
            Africa_Conakry,
            Africa_Dakar,
            America_Danmarkshavn,
            Europe_Dublin,
            Africa_El_Aaiun,
            Atlantic_Faroe,
            Africa_Freetown,
            Europe_Guernsey,
            Europe_Isle_of_Man,
            Europe_Jersey,
            Europe_Lisbon,
            Africa_Lome,
            Europe_London,
            Atlantic_Madeira,
            Africa_Monrovia,
            Africa_Nouakchott,
            Africa_Ouagadougou,
            Atlantic_Reykjavik,
            Africa_Sao_Tome,
            Atlantic_St_Helena,
            Antarctica_Troll,
            /// <summary>
            /// Value 192, at the end of the 0:00 run rather than at its start. Code looking for a
            /// zero-offset zone by position would reach Africa_Abidjan (164) first.
            /// </summary>
            UTC,
            /// <summary>
            /// Value 193, which opens the +1:00 run. That run mixes the Africa, Europe and Arctic
            /// prefixes.
            /// </summary>
            Africa_Algiers,
            Europe_Amsterdam,
            Europe_Andorra,
            Africa_Bangui,
            Europe_Belgrade,
            Europe_Berlin,
            Europe_Bratislava,
            Africa_Brazzaville,
            Europe_Brussels,
            Europe_Budapest,
            Europe_Busingen,
            Africa_Ceuta,
            Europe_Copenhagen,
            Africa_Douala,
            Europe_Gibraltar,
            Africa_Kinshasa,
            Africa_Lagos,
            Africa_Libreville,
            Europe_Ljubljana,
            Arctic_Longyearbyen,
            Africa_Luanda,
            Europe_Luxembourg,
            Europe_Madrid,
            Africa_Malabo,
            Europe_Malta,
            Europe_Monaco,
            Africa_Ndjamena,
            Africa_Niamey,
            Europe_Oslo,
            Europe_Paris,
            Europe_Podgorica,
            Africa_Porto_Novo,
            Europe_Prague,
            Europe_Rome,
            Europe_San_Marino,
            Europe_Sarajevo,
            Europe_Skopjel,
            Europe_Stockholm,
            Europe_Tirane,
            Africa_Tunis,
            Europe_Vaduz,
            Europe_Vatican,
            Europe_Vienna,
            Europe_Warsaw,
            Africa_Windhoek,
            Europe_Zagreb,
            Europe_Zurich,
            /// <summary>
            /// Value 240, which opens the +2:00 run.
            /// </summary>
            Asia_Amman,
            Europe_Athens,
            Asia_Beirut,
            Africa_Blantyre,
            Europe_Bucharest,
            Africa_Bujumbura,
            Africa_Cairo,
            Europe_Chisinau,
            Asia_Damascus,
            Africa_Gaborone,
            Asia_Gaza,
            Africa_Harare,
            Asia_Hebron,
            Europe_Helsinki,
            Europe_Istanbul,
            Asia_Jerusalem,
            Africa_Johannesburg,
            Europe_Kaliningrad,
            Europe_Kiev,
            Africa_Kigali,
            Africa_Lubumbashi,
            Africa_Lusaka,
            Africa_Maputo,
            Europe_Mariehamn,
            Africa_Maseru,
            Africa_Mbabane,
            Asia_Nicosia,
            Europe_Riga,
            Europe_Sofia,
            Europe_Tallinn,
            Africa_Tripoli,
            Europe_Uzhgorod,
            Europe_Vilnius,
            Europe_Zaporozhye,
            /// <summary>
            /// Value 274, which opens the +3:00 run. It is followed by Asia_Tehran (298) at +3:30.
            /// </summary>
            Africa_Addis_Ababa,
            Asia_Aden,
            Indian_Antananarivo,
            Africa_Asmara,
            Asia_Baghdad,
            Asia_Bahrain,
            Indian_Comoro,
            Africa_Dar_es_Salaam,
            Africa_Djibouti,
            Africa_Juba,
            Africa_Kampala,
            Africa_Khartoum,
            Asia_Kuwait,
            America_Maceio,
            Indian_Mayotte,
            Europe_Minsk,
            Africa_Mogadishu,
            Europe_Moscow,
            Africa_Nairobi,
            Asia_Qatar,
            Asia_Riyadh,
            Europe_Simferopol,
            Antarctica_Syowa,
            Europe_Volgograd,
            Asia_Tehran,
            Asia_Baku,
            Asia_Dubai,
            Indian_Mahe,
            Indian_Mauritius,
            Asia_Muscat,
            Indian_Reunion,
            Europe_Samara,
            Asia_Tbilisi,
            Asia_Yerevan,
            /// <summary>
            /// Value 308, the only +4:30 member, between the +4:00 run and the +5:00 run.
            /// </summary>
            Asia_Kabul,
            Asia_Aqtau,
            Asia_Aqtobe,
            Asia_Ashgabat,
            Asia_Dushanbe,
            Asia_Karachi,
            Indian_Kerguelen,
            Indian_Maldives,
            Antarctica_Mawson,
            Asia_Oral,
            Asia_Samarkand,
            Asia_Tashkent,
            Asia_Yekaterinburg,
            /// <summary>
            /// Value 321. Asia_Colombo and Asia_Kolkata (322) are the +5:30 members, and
            /// Asia_Kathmandu (323) at +5:45 comes next, before the +6:00 run.
            /// </summary>
            Asia_Colombo,
            Asia_Kolkata,
            Asia_Kathmandu,
            Asia_Almaty,
            Asia_Bishkek,
            Indian_Chagos,
            Asia_Dhaka,
            Asia_Novosibirsk,
            Asia_Omsk,
            Asia_Qyzylorda,
            Asia_Thimphu,
            Asia_Urumqi,
            Antarctica_Vostok,
            Indian_Cocos,
            Asia_Rangoon,
            Asia_Bangkok,
            Indian_Christmas,
            Antarctica_Davis,
            Asia_Ho_Chi_Minh,
            Asia_Hovd,
            Asia_Jakarta,
            Asia_Krasnoyarsk,
            Asia_Novokuznetsk,
            Asia_Phnom_Penh,
            Asia_Pontianak,
            Asia_Vientiane,
            Asia_Brunei,
            Antarctica_Casey,
            Asia_Choibalsan,
            Asia_Hong_Kong,
            Asia_Irkutsk,
            Asia_Kuala_Lumpur,
            Asia_Macau,
            Asia_Makassar,
            Asia_Manila,
            Australia_Perth,
            Asia_Shanghai,
            Asia_Singapore,
            Asia_Taipei,
            Asia_Ulaanbaatar,
            /// <summary>
            /// Value 361 at +8:30, followed by Australia_Eucla (362) at +8:45.
            /// </summary>
            Asia_Pyongyang,
            Australia_Eucla,
            Asia_Chita,
            Asia_Dili,
            Asia_Jayapura,
            Asia_Khandyga,
            Asia_Kuching,
            Pacific_Palau,
            Asia_Seoul,
            Asia_Tokyo,
            Asia_Yakutsk,
            Australia_Adelaide,
            Australia_Broken_Hill,
            Australia_Darwin,
            Australia_Brisbane,
            Pacific_Chuuk,
            Australia_Currie,
            Antarctica_DumontDUrville,
            Pacific_Guam,
            Australia_Hobart,
            Australia_Lindeman,
            Asia_Magadan,
            Australia_Melbourne,
            Pacific_Port_Moresby,
            Pacific_Saipan,
            Australia_Sydney,
            Asia_Ust_Nera,
            Asia_Vladivostok,
            /// <summary>
            /// Value 389, the only +10:30 member.
            /// </summary>
            Australia_Lord_Howe,
            Pacific_Bougainville,
            Pacific_Efate,
            Pacific_Guadalcanal,
            Pacific_Kosrae,
            Antarctica_Macquarie,
            Pacific_Norfolk,
            Pacific_Noumea,
            Pacific_Pohnpei,
            Asia_Sakhalin,
            Asia_Srednekolymsk,
            Asia_Anadyr,
            Pacific_Auckland,
            Pacific_Fiji,
            Pacific_Funafuti,
            Asia_Kamchatka,
            Pacific_Kwajalein,
            Pacific_Majuro,
            Antarctica_McMurdo,
            Pacific_Nauru,
            Pacific_Tarawa,
            Pacific_Wake,
            Pacific_Wallis,
            /// <summary>
            /// Value 412 at +12:45, after the +12:00 run and before the +13:00 run that starts with
            /// Pacific_Apia.
            /// </summary>
            Pacific_Chatham,
            Pacific_Apia,
            Pacific_Enderbury,
            Pacific_Fakaofo,
            Pacific_Tongatapu,
            /// <summary>
            /// The last member and the highest value, 417, which is also the highest written
            /// offset, +14:00. C# allows the trailing comma after it, so a new member can be
            /// appended on the next line without editing this one.
            /// </summary>
            Pacific_Kiritimati,
        }
    }
}
