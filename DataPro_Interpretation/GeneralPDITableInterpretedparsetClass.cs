/*
 * Interprets a versioned table of named raw values. ReInit picks the list of expected entries for
 * versions 1, 2, 3, 5 and 7, and sets an error text for any other number. After the base class has
 * filled FoundSignalsDictionary with values keyed by PDIDataNamesEnum, the static
 * GetFormatedValues turns them into display strings keyed by the strFormated names, and
 * GetFormatedSpecial copies a version-5 table into a PDIV5Info. Every read is gated by
 * CheckDataExists, so an absent entry counts as 0. Split values are rejoined high word first, and
 * errors are appended to a caller-supplied string instead of being thrown. CloneSpecific returns a
 * copy that has its own found-values dictionary.
 */
using System;
using System.Collections.Generic;

namespace SmartFrame.Modules.DataPro.Interpretation
{
  /// <summary>
  /// The generic base is keyed by PDIDataNamesEnum, so its found-values dictionary and its
  /// expected-signal list use this enum. The ICloneable contract is served through CloneSpecific.
  /// </summary>
  public class GeneralPDITableInterpretedparsetClass : InterpretedWorkparsetAbstractClass<GeneralPDITableInterpretedparsetClass.PDIDataNamesEnum>, ICloneable
  {
    #region Helper classes
    /// <summary>
    /// A plain holder filled only by GetFormatedSpecial. Its numeric fields stay 0 and dtBuild
    /// stays DateTime.MinValue when the table is not version 5. The same defaults remain in every
    /// field that would have been assigned after an exception was thrown.
    /// </summary>
    public class PDIV5Info
    {
      /// <summary>
      /// Rejoined from HighWord32BitProductIdSerial and LowWord32BitProductIdSerial with the high
      /// word in bits 16 to 31, so 0x0012 and 0xABCD give 0x0012ABCD.
      /// </summary>
      public UInt32 u32ProductSerial;
      /// <summary>
      /// Copied unchanged from the TMIBHWGeneration word.
      /// </summary>
      public UInt16 u16HWGen;
      /// <summary>
      /// Packs four words from most to least significant: Number2 high, Number2 low, Number1 high,
      /// Number1 low. This uses the full 64 bits.
      /// </summary>
      public UInt64 u64HWMod;
      public UInt16 u16HWRev;
      /// <summary>
      /// Rejoined high word first from the two Softwareeigenschaften words, in the same way as the
      /// product serial.
      /// </summary>
      public UInt32 u32SoftwareProperties;
      /// <summary>
      /// Copied as a single 16-bit word. GetFormatedValues prints the same value as three-digit
      /// decimal.
      /// </summary>
      public UInt16 u16CanID;
      public UInt16 u16RS485ID;
      public UInt16 u16EthTcpServer;
      public UInt16 u16ReservedWord0;
      public UInt16 u16StartPattern;
      /// <summary>
      /// Holds the raw DatenCRCSumme word as read. It is stored here and is not compared against
      /// anything.
      /// </summary>
      public UInt16 u16DataChecksum;
      /// <summary>
      /// A single 16-bit word, so it covers the full 0 to 65535 range of a port number.
      /// </summary>
      public UInt16 u16IPv4Port;
      /// <summary>
      /// Each of the six MAC fields holds one byte (0 to 255) in a UInt16. Bytes 5 and 4 come from
      /// the high and low halves of ETH_MAC_Adresse_high_word, bytes 3 and 2 from the middle word,
      /// and bytes 1 and 0 from the low word.
      /// </summary>
      public UInt16 u16MACAddressByte5;
      public UInt16 u16MACAddressByte4;
      public UInt16 u16MACAddressByte3;
      public UInt16 u16MACAddressByte2;
      public UInt16 u16MACAddressByte1;
      public UInt16 u16MACAddressByte0;
      /// <summary>
      /// The IPv4 byte fields are copied straight from the per-byte table entries, with Byte3
      /// leftmost in dotted form. Nothing limits them to 0 to 255.
      /// </summary>
      public UInt16 u16IPv4TargetByte3;
      public UInt16 u16IPv4TargetByte2;
      public UInt16 u16IPv4TargetByte1;
      public UInt16 u16IPv4TargetByte0;
      public UInt16 u16IPv4SourceByte3;
      public UInt16 u16IPv4SourceByte2;
      public UInt16 u16IPv4SourceByte1;
      public UInt16 u16IPv4SourceByte0;
      public UInt16 u16IPv4SubnetMaskByte3;
      public UInt16 u16IPv4SubnetMaskByte2;
      public UInt16 u16IPv4SubnetMaskByte1;
      public UInt16 u16IPv4SubnetMaskByte0;
      public UInt16 u16IPv4GatewayByte3;
      public UInt16 u16IPv4GatewayByte2;
      public UInt16 u16IPv4GatewayByte1;
      public UInt16 u16IPv4GatewayByte0;
      /// <summary>
      /// Word7 is the leftmost group of the address as WordsToIPv6String writes it, and Word0 is
      /// the rightmost.
      /// </summary>
      public UInt16 u16IPv6TargetWord7;
      public UInt16 u16IPv6TargetWord6;
      public UInt16 u16IPv6TargetWord5;
      public UInt16 u16IPv6TargetWord4;
      public UInt16 u16IPv6TargetWord3;
      public UInt16 u16IPv6TargetWord2;
      public UInt16 u16IPv6TargetWord1;
      public UInt16 u16IPv6TargetWord0;
      public UInt16 u16IPv6SourceWord7;
      public UInt16 u16IPv6SourceWord6;
      public UInt16 u16IPv6SourceWord5;
      public UInt16 u16IPv6SourceWord4;
      public UInt16 u16IPv6SourceWord3;
      public UInt16 u16IPv6SourceWord2;
      public UInt16 u16IPv6SourceWord1;
      public UInt16 u16IPv6SourceWord0;
      /// <summary>
      /// Stays DateTime.MinValue unless year, month and day form a valid date. A missing entry
      /// reads as 0, which makes the DateTime constructor throw, so this default is kept.
      /// </summary>
      public DateTime dtBuild = DateTime.MinValue;
    }
    #endregion
    #region enums
    /// <summary>
    /// The numbers are identifiers shared by all versions. Which entries a version contains, and in
    /// what order, is set by the version lists below, not by these values. Names carrying high/low
    /// or hi/lo mark halves that the formatting code rejoins, with the high half shifted left by
    /// 16.
    /// </summary>
    public enum PDIDataNamesEnum
    {
      u32_adress = 0,
      u16_start_pattern = 1,
      u16_pdi_version = 2,
      u16_network_id = 3,
      /// <summary>
      /// In versions 1 and 2 the nr1 and nr2 words together form 64-bit RFE and DSP numbers. The
      /// nr2 pair supplies the upper 32 bits and the nr1 pair the lower 32 bits.
      /// </summary>
      u16_high_u32_nr1_rfenumber = 4,
      u16_low_u32_nr1_rfenumber = 5,
      u16_high_u32_nr2_rfenummber = 6,
      u16_low_u32_nr2_rfenummber = 7,
      u16_high_u32_nr1_dspnumber = 8,
      u16_low_u32_nr1_dspnumber = 9,
      u16_high_u32_nr2_dspnumber = 10,
      u16_low_u32_nr2_dspnumber = 11,
      /// <summary>
      /// Each pair lists the odd-numbered character before the even one. The v1, v2 and v3 lists
      /// all keep this swapped order.
      /// </summary>
      u16_Softwareinfotag_char1 = 12,
      u16_Softwareinfotag_char0 = 13,
      u16_Softwareinfotag_char3 = 14,
      u16_Softwareinfotag_char2 = 15,
      u16_Softwareinfotag_char5 = 16,
      u16_Softwareinfotag_char4 = 17,
      u16_Softwareinfotag_char7 = 18,
      u16_Softwareinfotag_char6 = 19,
      u16_dsp_harware_mod = 20,
      u16_r_a_d_o_m_number = 21,
      u16_external_com_interfaces = 22,
      u16_extended_infotag_char1 = 23,
      u16_extended_infotag_char0 = 24,
      u16_extended_infotag_char3 = 25,
      u16_extended_infotag_char2 = 26,
      u16_extended_infotag_char5 = 27,
      u16_extended_infotag_char4 = 28,
      u16_extended_infotag_char7 = 29,
      u16_extended_infotag_char6 = 30,
      u16_winkelkorrtab_do_not_use = 31,
      /// <summary>
      /// The product serial words are shared by the v1, v2 and v3 lists. GetFormatedValues rejoins
      /// them into one 32-bit number for those three versions.
      /// </summary>
      u16_high_u32ProductSerial = 32,
      u16_low_u32ProductSerial = 33,
      u16_reserved0 = 34,
      u16_reserved1 = 35,
      u16_reserved2 = 36,
      u16_reserved3 = 37,
      u16_reserved4 = 38,
      u16_reserved5 = 39,
      u16_xor_checksum = 40,
      unused0 = 41,
      unused1 = 42,
      u16_dsp_hardware_GEN = 43,
      u16_dsp_hardware_mod = 44,
      u16_dsp_hardware_rev = 45,
      u16_rfe_GEN = 46,
      u16_rfe_mod = 47,
      u16_rfe_rev = 48,
      u16_r_a_d_o_m_GEN = 49,
      u16_r_a_d_o_m_mod = 50,
      u16_r_a_d_o_m_rev = 51,
      u16_chip_revsion = 52,
      /// <summary>
      /// Version 3 stores each hardware modification as two 32-bit halves, giving four words per
      /// part instead of the single word of version 2.
      /// </summary>
      u16_high_u32_nr1_dsp_hardware_mod = 53,
      u16_low_u32_nr1_dsp_hardware_mod = 54,
      u16_high_u32_nr2_dsp_hardware_mod = 55,
      u16_low_u32_nr2_dsp_hardware_mod = 56,
      u16_high_u32_nr1_rfe_mod = 57,
      u16_low_u32_nr1_rfe_mod = 58,
      u16_high_u32_nr2_rfe_mod = 59,
      u16_low_u32_nr2_rfe_mod = 60,
      u16_high_u32_nr1_r_a_d_o_m_mod = 61,
      u16_low_u32_nr1_r_a_d_o_m_mod = 62,
      u16_high_u32_nr2_r_a_d_o_m_mod = 63,
      u16_low_u32_nr2_r_a_d_o_m_mod = 64,
      /// <summary>
      /// Appears only in the v5 list, which has no u16_pdi_version entry.
      /// </summary>
      u16_datastructure_version_number = 65,
      u16_can_id = 66,
      u16_rs485_id = 67,
      /// <summary>
      /// The v5 table carries each IPv4 address both as two words and as four single-byte entries.
      /// The formatting code reads the four Byte entries.
      /// </summary>
      ETH_IPv4_Target_high_word = 68,
      ETH_IPv4_Target_low_word = 69,
      ETH_IPv4_Target_Byte3 = 70,
      ETH_IPv4_Target_Byte2 = 71,
      ETH_IPv4_Target_Byte1 = 72,
      ETH_IPv4_Target_Byte0 = 73,
      ETH_IPv4_Source_high_word = 74,
      ETH_IPv4_Source_low_word = 75,
      ETH_IPv4_Source_Byte3 = 76,
      ETH_IPv4_Source_Byte2 = 77,
      ETH_IPv4_Source_Byte1 = 78,
      ETH_IPv4_Source_Byte0 = 79,
      ETH_IPv6_Target_word7 = 80,
      ETH_IPv6_Target_word6 = 81,
      ETH_IPv6_Target_word5 = 82,
      ETH_IPv6_Target_word4 = 83,
      ETH_IPv6_Target_word3 = 84,
      ETH_IPv6_Target_word2 = 85,
      ETH_IPv6_Target_word1 = 86,
      ETH_IPv6_Target_word0 = 87,
      ETH_IPv6_Source_word7 = 88,
      ETH_IPv6_Source_word6 = 89,
      ETH_IPv6_Source_word5 = 90,
      ETH_IPv6_Source_word4 = 91,
      ETH_IPv6_Source_word3 = 92,
      ETH_IPv6_Source_word2 = 93,
      ETH_IPv6_Source_word1 = 94,
      ETH_IPv6_Source_word0 = 95,
      ETH_IPv4_SubNetMask_high_word = 96,
      ETH_IPv4_SubNetMask_low_word = 97,
      ETH_IPv4_SubNetMask_Byte3 = 98,
      ETH_IPv4_SubNetMask_Byte2 = 99,
      ETH_IPv4_SubNetMask_Byte1 = 100,
      ETH_IPv4_SubNetMask_Byte0 = 101,
      ETH_IPv4_Gateway_high_word = 102,
      ETH_IPv4_Gateway_low_word = 103,
      ETH_IPv4_Gateway_Byte3 = 104,
      ETH_IPv4_Gateway_Byte2 = 105,
      ETH_IPv4_Gateway_Byte1 = 106,
      ETH_IPv4_Gateway_Byte0 = 107,
      /// <summary>
      /// Read as one 16-bit value and printed in plain decimal.
      /// </summary>
      ETH_IPv4_Port = 108,
      /// <summary>
      /// Three words, from high to low. WordToBytes splits each into two bytes, giving the six MAC
      /// bytes.
      /// </summary>
      ETH_MAC_Adresse_high_word = 109,
      ETH_MAC_Adresse_middle_word = 110,
      ETH_MAC_Adresse_low_word = 111,
      HighWord32BitProductIdSerial = 112,
      LowWord32BitProductIdSerial = 113,
      TMIBHWGeneration = 114,
      /// <summary>
      /// The Number2 words form the upper 32 bits of the 64-bit hardware modification, and the
      /// Number1 words form the lower 32 bits, as FourU16ToU64GetDataSafe takes them.
      /// </summary>
      HighU32Number2TMIBModification = 115,
      LowU32Number2TMIBModification = 116,
      HighU32Number1TMIBModification = 117,
      LowU32Number1TMIBModification = 118,
      TMIBRevisionsStufe = 119,
      /// <summary>
      /// Year, month and day go unchanged into the DateTime constructor. The year must be the full
      /// number (1 to 9999), the month 1 to 12, and the day valid for that month.
      /// </summary>
      YearDateOfBuild = 120,
      MonthDateOfBuild = 121,
      DayDateOfBuild = 122,
      HighWord32BitSoftwareeigenschaften = 123,
      LowWord32BitSoftwareeigenschaften = 124,
      ETH_TCP_Server = 125,
      ReservedWord0 = 126,
      /// <summary>
      /// Printed by GetFormatedValues as a four-digit hex word.
      /// </summary>
      DatenCRCSumme = 127,
      /// <summary>
      /// In version 7 the product and DSP serials are single entries. The RF serial is split into
      /// lo and hi halves that GetFormatedValues rejoins.
      /// </summary>
      u32_product_serial = 128,
      u16_lo__u32_rf_serial = 129,
      u16_hi__u32_rf_serial = 130,
      u32_dsp_serial = 131,
      u32_product_generation = 132,
      u16_lo__u64_product_modification = 133,
      u48_hi__u64_product_modification = 134,
      u32_product_revision = 135,
      u16_lo__u32_dsp_board_generation = 136,
      u16_hi__u32_dsp_board_generation = 137,
      u32_lo__u64_dsp_board_modification = 138,
      u32_hi__u64_dsp_board_modification = 139,
      u16_lo__u32_dsp_board_revision = 140,
      u16_hi__u32_dsp_board_revision = 141,
      u32_rf_board_generation = 142,
      u48_lo__u64_rf_board_modification = 143,
      u16_hi__u64_rf_board_modification = 144,
      u32_rf_board_revision = 145,
      u32_radom_generation = 146,
      u16_lo__u64_radom_modification = 147,
      u48_hi__u64_radom_modification = 148,
      u32_radom_revision = 149,
      u16_lo__u32_housing_generation = 150,
      u16_hi__u32_housing_generation = 151,
      u32_lo__u64_housing_modification = 152,
      u32_hi__u64_housing_modification = 153,
      u16_lo__u32_housing_revision = 154,
      u16_hi__u32_housing_revision = 155,
      u32_lo__u64_mac_address = 156,
      u32_hi__u64_mac_address = 157,
      u8_infotag_char0 = 158,
      u8_infotag_char1 = 159,
      u8_infotag_char2 = 160,
      u8_infotag_char3 = 161,
      u8_infotag_char4 = 162,
      u8_infotag_char5 = 163,
      u8_infotag_char6 = 164,
      u8_infotag_char7 = 165,
      u8_infotag_char8 = 166,
      u8_extended_infotag_char00 = 167,
      u8_extended_infotag_char01 = 168,
      u8_extended_infotag_char02 = 169,
      u8_extended_infotag_char03 = 170,
      u8_extended_infotag_char04 = 171,
      u8_extended_infotag_char05 = 172,
      u8_extended_infotag_char06 = 173,
      u8_extended_infotag_char07 = 174,
      u8_extended_infotag_char08 = 175,
      u8_extended_infotag_char09 = 176,
      u8_extended_infotag_char10 = 177,
      u8_extended_infotag_char11 = 178,
      u8_extended_infotag_char12 = 179,
      u8_extended_infotag_char13 = 180,
      u8_extended_infotag_char14 = 181,
      u8_extended_infotag_char15 = 182,
      u8_extended_infotag_char16 = 183,
      u8_extended_infotag_char17 = 184,
      u8_extended_infotag_char18 = 185,
      u8_extended_infotag_char19 = 186,
      u8_extended_infotag_char20 = 187,
      u8_extended_infotag_char21 = 188,
      u8_extended_infotag_char22 = 189,
      u8_extended_infotag_char23 = 190,
      u8_extended_infotag_char24 = 191,
      u8_extended_infotag_char25 = 192,
      u8_extended_infotag_char26 = 193,
      u8_extended_infotag_char27 = 194,
      u8_extended_infotag_char28 = 195,
      u8_extended_infotag_char29 = 196,
      u8_extended_infotag_char30 = 197,
      u8_extended_infotag_char31 = 198,
      u8_extended_infotag_char32 = 199,
      u8_extended_infotag_char33 = 200,
      u8_extended_infotag_char34 = 201,
      u8_extended_infotag_char35 = 202,
      u8_extended_infotag_char36 = 203,
      u8_extended_infotag_char37 = 204,
      u8_extended_infotag_char38 = 205,
      u8_extended_infotag_char39 = 206,
      u8_extended_infotag_char40 = 207,
      u32_reserved_0 = 208,
      u16_lo__u32_reserved_1 = 209,
      u16_hi__u32_reserved_1 = 210,
      u32_reserved_2 = 211,
      u32_reserved_3 = 212,
      u16_lo__u32_reserved_4 = 213,
      u16_hi__u32_reserved_4 = 214,
      u32_reserved_5 = 215,
      u32_reserved_6 = 216,
      u16_lo__u32_reserved_7 = 217,
      u16_hi__u32_reserved_7 = 218,
      u32_reserved_8 = 219,
      u32_reserved_9 = 220
    }
    /// <summary>
    /// Starts at -1. GetFormatedValues stores the version it reads here, and its version 1 to 3
    /// branch tests this field to decide whether the nr2 words are included. ReInit never changes
    /// it because its parameter of the same name hides the field.
    /// </summary>
    private int i32Version = -1;
    /// <summary>
    /// These strings are the keys of the dictionary that GetFormatedValues returns. They are static
    /// and writable, so changing one changes the key used by every later call on every instance.
    /// </summary>
    public static string strFormatedRFENumber = "FormatedRFENumber";
    public static string strFormatedDspNumber = "FormatedDspNumber";
    public static string strFormatedProductSerial = "FormatedProductSerial";
    public static string strFormatedStartPattern = "FormatedStartPattern";
    public static string strFormatedVersionNumber = "FormatedVersionNumber";
    public static string strFormatedCanID = "FormatedCanID";
    public static string strFormatedRS485ID = "FormatedRS485ID";
    public static string strFormatedHWGeneration = "FormatedHWGeneration";
    public static string strFormatedHWModifikation = "FormatedHWModifikation";
    public static string strFormatedHWRevision = "FormatedHWRevision";
    public static string strFormatedDateOfBuild = "FormatedDateOfBuild";
    public static string strFormatedSoftwareProperties = "FormatedSoftwareProperties";
    public static string strFormatedEthernetTcpServer = "FormatedEthernetTcpServer";
    public static string strFormatedReservedWord0 = "FormatedReservedWord0";
    public static string strFormatedDataChecksum = "FormatedDataChecksum";
    public static string strFormatedIPv4Target = "FormatedIPv4Target";
    public static string strFormatedIPv4Source = "FormatedIPv4Source";
    public static string strFormatedIPv4SubNetMask = "FormatedIPv4SubNetMask";
    public static string strFormatedIPv4Gateway = "FormatedIPv4Gateway";
    public static string strFormatedIPv4Port = "FormatedIPv4Port";
    public static string strFormatedIPv6Target = "FormatedIPv6Target";
    public static string strFormatedIPv6Source = "FormatedIPv6Source";
    public static string strFormatedMACAddress = "FormatedMACAddress";

    /// <summary>
    /// Version 1 layout: RFE and DSP numbers as two 32-bit numbers split into words, eight info-tag
    /// characters in swapped pairs, the product serial as two words, reserved words, and a checksum
    /// word.
    /// </summary>
    private static List<PDIDataNamesEnum> ePDIV1DataNamesList = new List<PDIDataNamesEnum>
      {
        PDIDataNamesEnum.u32_adress,
        PDIDataNamesEnum.u16_start_pattern,
        PDIDataNamesEnum.u16_pdi_version,
        PDIDataNamesEnum.u16_network_id,
        PDIDataNamesEnum.u16_high_u32_nr1_rfenumber,
        PDIDataNamesEnum.u16_low_u32_nr1_rfenumber,
        PDIDataNamesEnum.u16_high_u32_nr2_rfenummber,
        PDIDataNamesEnum.u16_low_u32_nr2_rfenummber,
        PDIDataNamesEnum.u16_high_u32_nr1_dspnumber,
        PDIDataNamesEnum.u16_low_u32_nr1_dspnumber,
        PDIDataNamesEnum.u16_high_u32_nr2_dspnumber,
        PDIDataNamesEnum.u16_low_u32_nr2_dspnumber,
        PDIDataNamesEnum.u16_Softwareinfotag_char1,
        PDIDataNamesEnum.u16_Softwareinfotag_char0,
        PDIDataNamesEnum.u16_Softwareinfotag_char3,
        PDIDataNamesEnum.u16_Softwareinfotag_char2,
        PDIDataNamesEnum.u16_Softwareinfotag_char5,
        PDIDataNamesEnum.u16_Softwareinfotag_char4,
        PDIDataNamesEnum.u16_Softwareinfotag_char7,
        PDIDataNamesEnum.u16_Softwareinfotag_char6,
        PDIDataNamesEnum.u16_dsp_harware_mod,
        PDIDataNamesEnum.u16_r_a_d_o_m_number,
        PDIDataNamesEnum.u16_external_com_interfaces,
        PDIDataNamesEnum.u16_extended_infotag_char1,
        PDIDataNamesEnum.u16_extended_infotag_char0,
        PDIDataNamesEnum.u16_extended_infotag_char3,
        PDIDataNamesEnum.u16_extended_infotag_char2,
        PDIDataNamesEnum.u16_extended_infotag_char5,
        PDIDataNamesEnum.u16_extended_infotag_char4,
        PDIDataNamesEnum.u16_extended_infotag_char7,
        PDIDataNamesEnum.u16_extended_infotag_char6,
        PDIDataNamesEnum.u16_winkelkorrtab_do_not_use,
        PDIDataNamesEnum.u16_high_u32ProductSerial,
        PDIDataNamesEnum.u16_low_u32ProductSerial,
        PDIDataNamesEnum.u16_reserved0,
        PDIDataNamesEnum.u16_reserved1,
        PDIDataNamesEnum.u16_reserved2,
        PDIDataNamesEnum.u16_reserved3,
        PDIDataNamesEnum.u16_reserved4,
        PDIDataNamesEnum.u16_reserved5,
        PDIDataNamesEnum.u16_xor_checksum,
        PDIDataNamesEnum.unused0,
        PDIDataNamesEnum.unused1
      };
    /// <summary>
    /// Version 2 keeps the v1 serial words. It replaces the single hardware-mod and r_a_d_o_m
    /// number entries with generation, modification and revision words for the DSP, RFE and
    /// r_a_d_o_m parts, and adds a chip revision.
    /// </summary>
    private static List<PDIDataNamesEnum> ePDIV2DataNamesList = new List<PDIDataNamesEnum>
      {
        PDIDataNamesEnum.u32_adress,
        PDIDataNamesEnum.u16_start_pattern,
        PDIDataNamesEnum.u16_pdi_version,
        PDIDataNamesEnum.u16_network_id,
        PDIDataNamesEnum.u16_high_u32_nr1_rfenumber,
        PDIDataNamesEnum.u16_low_u32_nr1_rfenumber,
        PDIDataNamesEnum.u16_high_u32_nr2_rfenummber,
        PDIDataNamesEnum.u16_low_u32_nr2_rfenummber,
        PDIDataNamesEnum.u16_high_u32_nr1_dspnumber,
        PDIDataNamesEnum.u16_low_u32_nr1_dspnumber,
        PDIDataNamesEnum.u16_high_u32_nr2_dspnumber,
        PDIDataNamesEnum.u16_low_u32_nr2_dspnumber,
        PDIDataNamesEnum.u16_Softwareinfotag_char1,
        PDIDataNamesEnum.u16_Softwareinfotag_char0,
        PDIDataNamesEnum.u16_Softwareinfotag_char3,
        PDIDataNamesEnum.u16_Softwareinfotag_char2,
        PDIDataNamesEnum.u16_Softwareinfotag_char5,
        PDIDataNamesEnum.u16_Softwareinfotag_char4,
        PDIDataNamesEnum.u16_Softwareinfotag_char7,
        PDIDataNamesEnum.u16_Softwareinfotag_char6,
        PDIDataNamesEnum.u16_dsp_hardware_GEN,
        PDIDataNamesEnum.u16_dsp_hardware_mod,
        PDIDataNamesEnum.u16_dsp_hardware_rev,
        PDIDataNamesEnum.u16_rfe_GEN,
        PDIDataNamesEnum.u16_rfe_mod,
        PDIDataNamesEnum.u16_rfe_rev,
        PDIDataNamesEnum.u16_r_a_d_o_m_GEN,
        PDIDataNamesEnum.u16_r_a_d_o_m_mod,
        PDIDataNamesEnum.u16_r_a_d_o_m_rev,
        PDIDataNamesEnum.u16_external_com_interfaces,
        PDIDataNamesEnum.u16_extended_infotag_char1,
        PDIDataNamesEnum.u16_extended_infotag_char0,
        PDIDataNamesEnum.u16_extended_infotag_char3,
        PDIDataNamesEnum.u16_extended_infotag_char2,
        PDIDataNamesEnum.u16_extended_infotag_char5,
        PDIDataNamesEnum.u16_extended_infotag_char4,
        PDIDataNamesEnum.u16_extended_infotag_char7,
        PDIDataNamesEnum.u16_extended_infotag_char6,
        PDIDataNamesEnum.u16_chip_revsion,
        PDIDataNamesEnum.u16_high_u32ProductSerial,
        PDIDataNamesEnum.u16_low_u32ProductSerial,
        PDIDataNamesEnum.u16_reserved0,
        PDIDataNamesEnum.u16_reserved1,
        PDIDataNamesEnum.u16_reserved2,
        PDIDataNamesEnum.u16_xor_checksum,
        PDIDataNamesEnum.unused0,
        PDIDataNamesEnum.unused1
      };
    /// <summary>
    /// Version 3 drops the nr2 halves, so RFE and DSP numbers are 32-bit here. It moves the product
    /// serial near the front and gives each hardware modification four words. GetFormatedValues
    /// skips the nr2 words for version 3 and above.
    /// </summary>
    private static List<PDIDataNamesEnum> ePDIV3DataNamesList = new List<PDIDataNamesEnum>
      {
        PDIDataNamesEnum.u32_adress,
        PDIDataNamesEnum.u16_start_pattern,
        PDIDataNamesEnum.u16_pdi_version,
        PDIDataNamesEnum.u16_network_id,
        PDIDataNamesEnum.u16_high_u32ProductSerial,
        PDIDataNamesEnum.u16_low_u32ProductSerial,
        PDIDataNamesEnum.u16_high_u32_nr1_rfenumber,
        PDIDataNamesEnum.u16_low_u32_nr1_rfenumber,
        PDIDataNamesEnum.u16_high_u32_nr1_dspnumber,
        PDIDataNamesEnum.u16_low_u32_nr1_dspnumber,
        PDIDataNamesEnum.u16_Softwareinfotag_char1,
        PDIDataNamesEnum.u16_Softwareinfotag_char0,
        PDIDataNamesEnum.u16_Softwareinfotag_char3,
        PDIDataNamesEnum.u16_Softwareinfotag_char2,
        PDIDataNamesEnum.u16_Softwareinfotag_char5,
        PDIDataNamesEnum.u16_Softwareinfotag_char4,
        PDIDataNamesEnum.u16_Softwareinfotag_char7,
        PDIDataNamesEnum.u16_Softwareinfotag_char6,
        PDIDataNamesEnum.u16_dsp_hardware_GEN,
        PDIDataNamesEnum.u16_high_u32_nr1_dsp_hardware_mod,
        PDIDataNamesEnum.u16_low_u32_nr1_dsp_hardware_mod,
        PDIDataNamesEnum.u16_high_u32_nr2_dsp_hardware_mod,
        PDIDataNamesEnum.u16_low_u32_nr2_dsp_hardware_mod,
        PDIDataNamesEnum.u16_dsp_hardware_rev,
        PDIDataNamesEnum.u16_rfe_GEN,
        PDIDataNamesEnum.u16_high_u32_nr1_rfe_mod,
        PDIDataNamesEnum.u16_low_u32_nr1_rfe_mod,
        PDIDataNamesEnum.u16_high_u32_nr2_rfe_mod,
        PDIDataNamesEnum.u16_low_u32_nr2_rfe_mod,
        PDIDataNamesEnum.u16_rfe_rev,
        PDIDataNamesEnum.u16_r_a_d_o_m_GEN,
        PDIDataNamesEnum.u16_high_u32_nr1_r_a_d_o_m_mod,
        PDIDataNamesEnum.u16_low_u32_nr1_r_a_d_o_m_mod,
        PDIDataNamesEnum.u16_high_u32_nr2_r_a_d_o_m_mod,
        PDIDataNamesEnum.u16_low_u32_nr2_r_a_d_o_m_mod,
        PDIDataNamesEnum.u16_r_a_d_o_m_rev,
        PDIDataNamesEnum.u16_extended_infotag_char1,
        PDIDataNamesEnum.u16_extended_infotag_char0,
        PDIDataNamesEnum.u16_extended_infotag_char3,
        PDIDataNamesEnum.u16_extended_infotag_char2,
        PDIDataNamesEnum.u16_extended_infotag_char5,
        PDIDataNamesEnum.u16_extended_infotag_char4,
        PDIDataNamesEnum.u16_extended_infotag_char7,
        PDIDataNamesEnum.u16_extended_infotag_char6,
        PDIDataNamesEnum.u16_reserved0,
        PDIDataNamesEnum.u16_reserved1,
        PDIDataNamesEnum.u16_reserved2,
        PDIDataNamesEnum.u16_reserved3,
        PDIDataNamesEnum.u16_xor_checksum
      };
    /// <summary>
    /// Version 5 uses a different layout with no address entry. It holds identifiers, IPv4 and IPv6
    /// addresses, a MAC address, hardware data, a build date, software properties and a checksum
    /// word. Only GetFormatedSpecial and the version-5 branch of GetFormatedValues decode it.
    /// </summary>
    private static List<PDIDataNamesEnum> ePDIV5DataNamesList = new List<PDIDataNamesEnum>
      {
        PDIDataNamesEnum.u16_start_pattern,
        PDIDataNamesEnum.u16_datastructure_version_number,
        PDIDataNamesEnum.u16_can_id,
        PDIDataNamesEnum.u16_rs485_id,
        PDIDataNamesEnum.ETH_IPv4_Target_high_word,
        PDIDataNamesEnum.ETH_IPv4_Target_low_word,
        PDIDataNamesEnum.ETH_IPv4_Target_Byte3,
        PDIDataNamesEnum.ETH_IPv4_Target_Byte2,
        PDIDataNamesEnum.ETH_IPv4_Target_Byte1,
        PDIDataNamesEnum.ETH_IPv4_Target_Byte0,
        PDIDataNamesEnum.ETH_IPv4_Source_high_word,
        PDIDataNamesEnum.ETH_IPv4_Source_low_word,
        PDIDataNamesEnum.ETH_IPv4_Source_Byte3,
        PDIDataNamesEnum.ETH_IPv4_Source_Byte2,
        PDIDataNamesEnum.ETH_IPv4_Source_Byte1,
        PDIDataNamesEnum.ETH_IPv4_Source_Byte0,
        PDIDataNamesEnum.ETH_IPv6_Target_word7,
        PDIDataNamesEnum.ETH_IPv6_Target_word6,
        PDIDataNamesEnum.ETH_IPv6_Target_word5,
        PDIDataNamesEnum.ETH_IPv6_Target_word4,
        PDIDataNamesEnum.ETH_IPv6_Target_word3,
        PDIDataNamesEnum.ETH_IPv6_Target_word2,
        PDIDataNamesEnum.ETH_IPv6_Target_word1,
        PDIDataNamesEnum.ETH_IPv6_Target_word0,
        PDIDataNamesEnum.ETH_IPv6_Source_word7,
        PDIDataNamesEnum.ETH_IPv6_Source_word6,
        PDIDataNamesEnum.ETH_IPv6_Source_word5,
        PDIDataNamesEnum.ETH_IPv6_Source_word4,
        PDIDataNamesEnum.ETH_IPv6_Source_word3,
        PDIDataNamesEnum.ETH_IPv6_Source_word2,
        PDIDataNamesEnum.ETH_IPv6_Source_word1,
        PDIDataNamesEnum.ETH_IPv6_Source_word0,
        PDIDataNamesEnum.ETH_IPv4_SubNetMask_high_word,
        PDIDataNamesEnum.ETH_IPv4_SubNetMask_low_word,
        PDIDataNamesEnum.ETH_IPv4_SubNetMask_Byte3,
        PDIDataNamesEnum.ETH_IPv4_SubNetMask_Byte2,
        PDIDataNamesEnum.ETH_IPv4_SubNetMask_Byte1,
        PDIDataNamesEnum.ETH_IPv4_SubNetMask_Byte0,
        PDIDataNamesEnum.ETH_IPv4_Gateway_high_word,
        PDIDataNamesEnum.ETH_IPv4_Gateway_low_word,
        PDIDataNamesEnum.ETH_IPv4_Gateway_Byte3,
        PDIDataNamesEnum.ETH_IPv4_Gateway_Byte2,
        PDIDataNamesEnum.ETH_IPv4_Gateway_Byte1,
        PDIDataNamesEnum.ETH_IPv4_Gateway_Byte0,
        PDIDataNamesEnum.ETH_IPv4_Port,
        PDIDataNamesEnum.ETH_MAC_Adresse_high_word,
        PDIDataNamesEnum.ETH_MAC_Adresse_middle_word,
        PDIDataNamesEnum.ETH_MAC_Adresse_low_word,
        PDIDataNamesEnum.HighWord32BitProductIdSerial,
        PDIDataNamesEnum.LowWord32BitProductIdSerial,
        PDIDataNamesEnum.TMIBHWGeneration,
        PDIDataNamesEnum.HighU32Number2TMIBModification,
        PDIDataNamesEnum.LowU32Number2TMIBModification,
        PDIDataNamesEnum.HighU32Number1TMIBModification,
        PDIDataNamesEnum.LowU32Number1TMIBModification,
        PDIDataNamesEnum.TMIBRevisionsStufe,
        PDIDataNamesEnum.YearDateOfBuild,
        PDIDataNamesEnum.MonthDateOfBuild,
        PDIDataNamesEnum.DayDateOfBuild,
        PDIDataNamesEnum.HighWord32BitSoftwareeigenschaften,
        PDIDataNamesEnum.LowWord32BitSoftwareeigenschaften,
        PDIDataNamesEnum.ETH_TCP_Server,
        PDIDataNamesEnum.ReservedWord0,
        PDIDataNamesEnum.DatenCRCSumme               
      };
    /// <summary>
    /// Version 7 holds serials plus generations, modifications and revisions for the product,
    /// boards, r_a_d_o_m and housing, along with a MAC address, info-tag characters and reserved
    /// words. GetFormatedValues formats only the product, DSP and RF serials from it.
    /// </summary>
    private static List<PDIDataNamesEnum> ePDIV7DataNamesList = new List<PDIDataNamesEnum>
      {
        PDIDataNamesEnum.u32_product_serial,
        PDIDataNamesEnum.u16_lo__u32_rf_serial,
        PDIDataNamesEnum.u16_hi__u32_rf_serial,
        PDIDataNamesEnum.u32_dsp_serial,
        PDIDataNamesEnum.u32_product_generation,
        PDIDataNamesEnum.u16_lo__u64_product_modification,
        PDIDataNamesEnum.u48_hi__u64_product_modification,
        PDIDataNamesEnum.u32_product_revision,
        PDIDataNamesEnum.u16_lo__u32_dsp_board_generation,
        PDIDataNamesEnum.u16_hi__u32_dsp_board_generation,
        PDIDataNamesEnum.u32_lo__u64_dsp_board_modification,
        PDIDataNamesEnum.u32_hi__u64_dsp_board_modification,
        PDIDataNamesEnum.u16_lo__u32_dsp_board_revision,
        PDIDataNamesEnum.u16_hi__u32_dsp_board_revision,
        PDIDataNamesEnum.u32_rf_board_generation,
        PDIDataNamesEnum.u48_lo__u64_rf_board_modification,
        PDIDataNamesEnum.u16_hi__u64_rf_board_modification,
        PDIDataNamesEnum.u32_rf_board_revision,
        PDIDataNamesEnum.u32_radom_generation,
        PDIDataNamesEnum.u16_lo__u64_radom_modification,
        PDIDataNamesEnum.u48_hi__u64_radom_modification,
        PDIDataNamesEnum.u32_radom_revision,
        PDIDataNamesEnum.u16_lo__u32_housing_generation,
        PDIDataNamesEnum.u16_hi__u32_housing_generation,
        PDIDataNamesEnum.u32_lo__u64_housing_modification,
        PDIDataNamesEnum.u32_hi__u64_housing_modification,
        PDIDataNamesEnum.u16_lo__u32_housing_revision,
        PDIDataNamesEnum.u16_hi__u32_housing_revision,
        PDIDataNamesEnum.u32_lo__u64_mac_address,
        PDIDataNamesEnum.u32_hi__u64_mac_address,
        PDIDataNamesEnum.u8_infotag_char0,
        PDIDataNamesEnum.u8_infotag_char1,
        PDIDataNamesEnum.u8_infotag_char2,
        PDIDataNamesEnum.u8_infotag_char3,
        PDIDataNamesEnum.u8_infotag_char4,
        PDIDataNamesEnum.u8_infotag_char5,
        PDIDataNamesEnum.u8_infotag_char6,
        PDIDataNamesEnum.u8_infotag_char7,
        PDIDataNamesEnum.u8_infotag_char8,
        PDIDataNamesEnum.u8_extended_infotag_char00,
        PDIDataNamesEnum.u8_extended_infotag_char01,
        PDIDataNamesEnum.u8_extended_infotag_char02,
        PDIDataNamesEnum.u8_extended_infotag_char03,
        PDIDataNamesEnum.u8_extended_infotag_char04,
        PDIDataNamesEnum.u8_extended_infotag_char05,
        PDIDataNamesEnum.u8_extended_infotag_char06,
        PDIDataNamesEnum.u8_extended_infotag_char07,
        PDIDataNamesEnum.u8_extended_infotag_char08,
        PDIDataNamesEnum.u8_extended_infotag_char09,
        PDIDataNamesEnum.u8_extended_infotag_char10,
        PDIDataNamesEnum.u8_extended_infotag_char11,
        PDIDataNamesEnum.u8_extended_infotag_char12,
        PDIDataNamesEnum.u8_extended_infotag_char13,
        PDIDataNamesEnum.u8_extended_infotag_char14,
        PDIDataNamesEnum.u8_extended_infotag_char15,
        PDIDataNamesEnum.u8_extended_infotag_char16,
        PDIDataNamesEnum.u8_extended_infotag_char17,
        PDIDataNamesEnum.u8_extended_infotag_char18,
        PDIDataNamesEnum.u8_extended_infotag_char19,
        PDIDataNamesEnum.u8_extended_infotag_char20,
        PDIDataNamesEnum.u8_extended_infotag_char21,
        PDIDataNamesEnum.u8_extended_infotag_char22,
        PDIDataNamesEnum.u8_extended_infotag_char23,
        PDIDataNamesEnum.u8_extended_infotag_char24,
        PDIDataNamesEnum.u8_extended_infotag_char25,
        PDIDataNamesEnum.u8_extended_infotag_char26,
        PDIDataNamesEnum.u8_extended_infotag_char27,
        PDIDataNamesEnum.u8_extended_infotag_char28,
        PDIDataNamesEnum.u8_extended_infotag_char29,
        PDIDataNamesEnum.u8_extended_infotag_char30,
        PDIDataNamesEnum.u8_extended_infotag_char31,
        PDIDataNamesEnum.u8_extended_infotag_char32,
        PDIDataNamesEnum.u8_extended_infotag_char33,
        PDIDataNamesEnum.u8_extended_infotag_char34,
        PDIDataNamesEnum.u8_extended_infotag_char35,
        PDIDataNamesEnum.u8_extended_infotag_char36,
        PDIDataNamesEnum.u8_extended_infotag_char37,
        PDIDataNamesEnum.u8_extended_infotag_char38,
        PDIDataNamesEnum.u8_extended_infotag_char39,
        PDIDataNamesEnum.u8_extended_infotag_char40,
        PDIDataNamesEnum.u32_reserved_0,
        PDIDataNamesEnum.u16_lo__u32_reserved_1,
        PDIDataNamesEnum.u16_hi__u32_reserved_1,
        PDIDataNamesEnum.u32_reserved_2,
        PDIDataNamesEnum.u32_reserved_3,
        PDIDataNamesEnum.u16_lo__u32_reserved_4,
        PDIDataNamesEnum.u16_hi__u32_reserved_4,
        PDIDataNamesEnum.u32_reserved_5,
        PDIDataNamesEnum.u32_reserved_6,
        PDIDataNamesEnum.u16_lo__u32_reserved_7,
        PDIDataNamesEnum.u16_hi__u32_reserved_7,
        PDIDataNamesEnum.u32_reserved_8,
        PDIDataNamesEnum.u32_reserved_9
      };
    #endregion
    /// <summary>
    /// Passes the fixed name to the base. Because i32Version still holds its initial -1, strError
    /// starts as "-1 = unknown pdi version".
    /// </summary>
    public GeneralPDITableInterpretedparsetClass()
      : base("GeneralPDITableInterpretedparset")
    {
      strError = i32Version.ToString() + " = unknown pdi version";
    }
    #region functions
    /// <summary>
    /// Calls ReSet with the version, then chooses the expected-entry list for that version.
    /// Versions 4 and 6, and any number outside 1 to 7, only set strError to "&lt;n&gt; = unknown
    /// pdi version" and assign no list.
    /// </summary>
    public override void ReInit(int i32Version)
    {
      ReSet(i32Version);

      switch (i32Version)
      {
        // Each known version assigns the shared static list itself rather than a copy made here.
        case 1:
          TExpectedSignalsList = ePDIV1DataNamesList;
          break;

        case 2:
          TExpectedSignalsList = ePDIV2DataNamesList;
          break;

        case 3:
          TExpectedSignalsList = ePDIV3DataNamesList;
          break;

        // Version 4 has no layout list in this class, so it is treated like an unknown number.
        case 4:
          strError = i32Version.ToString() + " = unknown pdi version";
          break;

        // Version 5 uses the network-style layout that GetFormatedSpecial requires.
        case 5:
          TExpectedSignalsList = ePDIV5DataNamesList;
          break;

        case 6:
          strError = i32Version.ToString() + " = unknown pdi version";
          break;

        case 7:
          TExpectedSignalsList = ePDIV7DataNamesList;
          break;

        // Covers 0, negative numbers such as the -1 default, and numbers above 7.
        default:
          strError = i32Version.ToString() + " = unknown pdi version";
          break;
      }
    }

    /// <summary>
    /// Reads a version-5 table into a new PDIV5Info. An incomplete table only appends the object's
    /// strError, and reading continues with missing entries as 0. Any other version returns an
    /// object left at its defaults and appends a message naming the version found. Messages are
    /// concatenated onto strError, so the caller gets every problem in one string.
    /// </summary>
    public static PDIV5Info GetFormatedSpecial(GeneralPDITableInterpretedparsetClass PDITableWorkparset, bool bGetAllAsDecimal, ref string strError)
    {
      PDIV5Info pdi_v5_info = new PDIV5Info();

      // Missing entries are reported here but are not fatal. The reads below still run, so a
      // partial table gives a partially filled result.
      if (PDITableWorkparset.CheckAllFound() == false)
      {
        strError += PDITableWorkparset.strError;
      }

      try
      {
        // Starts at -1 so that, if GetVersion leaves it unchanged, the version check fails and the
        // message reports -1.
        int iTemp = -1;
        PDITableWorkparset.GetVersion(ref iTemp, ref strError);
        if (iTemp == 5)
        {
          // Words are rejoined high first, so high 0x0001 and low 0x0002 give 0x00010002.
          pdi_v5_info.u32ProductSerial = TwoU16ToU32GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.HighWord32BitProductIdSerial, PDIDataNamesEnum.LowWord32BitProductIdSerial);
          pdi_v5_info.u16HWGen = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.TMIBHWGeneration);
          // The Number2 pair becomes the upper 32 bits and the Number1 pair the lower 32 bits.
          pdi_v5_info.u64HWMod = FourU16ToU64GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.HighU32Number2TMIBModification, PDIDataNamesEnum.LowU32Number2TMIBModification,
                                                          PDIDataNamesEnum.HighU32Number1TMIBModification, PDIDataNamesEnum.LowU32Number1TMIBModification);
          pdi_v5_info.u16HWRev = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.TMIBRevisionsStufe);
          pdi_v5_info.u32SoftwareProperties = TwoU16ToU32GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.HighWord32BitSoftwareeigenschaften, PDIDataNamesEnum.LowWord32BitSoftwareeigenschaften);
          pdi_v5_info.u16CanID = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.u16_can_id);
          pdi_v5_info.u16RS485ID = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.u16_rs485_id);
          // Year, month and day are widened to int because the DateTime constructor takes int
          // arguments.
          int iYear = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.YearDateOfBuild);
          int iMonth = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.MonthDateOfBuild);
          int DDate = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.DayDateOfBuild);
          // Throws ArgumentOutOfRangeException for an impossible date, including the 0 that a
          // missing entry yields. The catch then records it, and every field assigned after this
          // line keeps its default value.
          pdi_v5_info.dtBuild = new DateTime(iYear, iMonth, DDate);
          // IPv4 bytes are copied one entry each, Byte3 to Byte0, for target, source, subnet mask
          // and gateway in turn.
          pdi_v5_info.u16IPv4TargetByte3 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv4_Target_Byte3);
          pdi_v5_info.u16IPv4TargetByte2 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv4_Target_Byte2);
          pdi_v5_info.u16IPv4TargetByte1 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv4_Target_Byte1);
          pdi_v5_info.u16IPv4TargetByte0 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv4_Target_Byte0);
          pdi_v5_info.u16IPv4SourceByte3 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv4_Source_Byte3);
          pdi_v5_info.u16IPv4SourceByte2 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv4_Source_Byte2);
          pdi_v5_info.u16IPv4SourceByte1 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv4_Source_Byte1);
          pdi_v5_info.u16IPv4SourceByte0 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv4_Source_Byte0);
          pdi_v5_info.u16IPv4SubnetMaskByte3 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv4_SubNetMask_Byte3);
          pdi_v5_info.u16IPv4SubnetMaskByte2 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv4_SubNetMask_Byte2);
          pdi_v5_info.u16IPv4SubnetMaskByte1 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv4_SubNetMask_Byte1);
          pdi_v5_info.u16IPv4SubnetMaskByte0 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv4_SubNetMask_Byte0);
          pdi_v5_info.u16IPv4GatewayByte3 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv4_Gateway_Byte3);
          pdi_v5_info.u16IPv4GatewayByte2 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv4_Gateway_Byte2);
          pdi_v5_info.u16IPv4GatewayByte1 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv4_Gateway_Byte1);
          pdi_v5_info.u16IPv4GatewayByte0 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv4_Gateway_Byte0);
          pdi_v5_info.u16IPv4Port = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv4_Port);
          // WordToBytes splits each MAC word into a high and a low byte. The same two locals are
          // reused for all three words, so each pair must be copied out before the next call.
          UInt16 u16HB = 0;
          UInt16 u16LB = 0;
          // A high word of 0x1A2B gives byte 5 = 0x1A and byte 4 = 0x2B.
          WordToBytes(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_MAC_Adresse_high_word, out u16HB, out u16LB);
          pdi_v5_info.u16MACAddressByte5 = u16HB;
          pdi_v5_info.u16MACAddressByte4 = u16LB;
          WordToBytes(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_MAC_Adresse_middle_word, out u16HB, out u16LB);
          pdi_v5_info.u16MACAddressByte3 = u16HB;
          pdi_v5_info.u16MACAddressByte2 = u16LB;
          WordToBytes(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_MAC_Adresse_low_word, out u16HB, out u16LB);
          pdi_v5_info.u16MACAddressByte1 = u16HB;
          pdi_v5_info.u16MACAddressByte0 = u16LB;
          // The eight IPv6 words per address are copied in order from word7 to word0, with no byte
          // swapping.
          pdi_v5_info.u16IPv6TargetWord7 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv6_Target_word7);
          pdi_v5_info.u16IPv6TargetWord6 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv6_Target_word6);
          pdi_v5_info.u16IPv6TargetWord5 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv6_Target_word5);
          pdi_v5_info.u16IPv6TargetWord4 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv6_Target_word4);
          pdi_v5_info.u16IPv6TargetWord3 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv6_Target_word3);
          pdi_v5_info.u16IPv6TargetWord2 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv6_Target_word2);
          pdi_v5_info.u16IPv6TargetWord1 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv6_Target_word1);
          pdi_v5_info.u16IPv6TargetWord0 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv6_Target_word0);
          pdi_v5_info.u16IPv6SourceWord7 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv6_Source_word7);
          pdi_v5_info.u16IPv6SourceWord6 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv6_Source_word6);
          pdi_v5_info.u16IPv6SourceWord5 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv6_Source_word5);
          pdi_v5_info.u16IPv6SourceWord4 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv6_Source_word4);
          pdi_v5_info.u16IPv6SourceWord3 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv6_Source_word3);
          pdi_v5_info.u16IPv6SourceWord2 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv6_Source_word2);
          pdi_v5_info.u16IPv6SourceWord1 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv6_Source_word1);
          pdi_v5_info.u16IPv6SourceWord0 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv6_Source_word0);
          pdi_v5_info.u16EthTcpServer = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_TCP_Server);
          pdi_v5_info.u16ReservedWord0 = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.ReservedWord0);
          // The start pattern and checksum words are copied last. Because of that, an exception
          // raised earlier in the block leaves both at 0.
          pdi_v5_info.u16StartPattern = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.u16_start_pattern);
          pdi_v5_info.u16DataChecksum = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.DatenCRCSumme);
        }
        else
        {
          // Appended with no separator, like every message in this class, so strError can hold
          // several messages run together.
          strError += "PDI Table Workparset, GetFormatedSpecial() Expected Version was 5, Current Version is: " + iTemp.ToString();
        }
      }
      catch (Exception e)
      {
        // Catches DateTime and Convert exceptions alike. The returned object keeps whatever fields
        // were set before the throw.
        strError += "PDI Table Workparset, GetFormatedSpecial() Could not convert object(s) formated form, exception = " + e.ToString();
      }
      return pdi_v5_info;
    }

    /// <summary>
    /// Builds display strings keyed by the strFormated names. The version number is added first as
    /// decimal. For versions 1, 2, 3 and 7 the product serial, DSP number and RFE number follow;
    /// version 5 adds the full hardware and network set; any other version adds nothing more.
    /// Numbers are hex with a 0x prefix unless bGetAllAsDecimal is true.
    /// </summary>
    public static Dictionary<string, object> GetFormatedValues(GeneralPDITableInterpretedparsetClass PDITableWorkparset, bool bGetAllAsDecimal, ref string strError)
    {
      // An incomplete table is reported through strError but is not treated as fatal.
      if (PDITableWorkparset.CheckAllFound() == false)
      {
        strError += PDITableWorkparset.strError;
      }

      // A fresh dictionary per call, so each key is added once and Add never meets a duplicate.
      Dictionary<string, object> _dictionary = new Dictionary<string, object>();
      try
      {
        // strCommon0 is the prefix and strCommon1 the format string. "X" gives uppercase hex of
        // minimal length and an empty format gives plain decimal, so 42 prints as "0x2A" or "42".
        string strCommon0 = "0x";
        string strCommon1 = "X";
        if (bGetAllAsDecimal)
        {
          strCommon0 = string.Empty;
          strCommon1 = string.Empty;
        }

        // Reused scratch values, reset to 0 before each number is built.
        UInt32 u32SerTemp = 0;
        UInt64 u64SerTemp = 0;
        int iVersion = -1;
        PDITableWorkparset.GetVersion(ref iVersion, ref strError);
        // Stored on the object because the version 1 to 3 branch below tests the field, not the
        // local, to decide whether the nr2 words are used.
        PDITableWorkparset.i32Version = iVersion;
        // Added before the switch, so even an unknown version yields a one-entry dictionary.
        _dictionary.Add(strFormatedVersionNumber, iVersion.ToString());
        switch (iVersion)
        {
          // Versions 1 to 3 store serial halves as separate 16-bit words. Each value is built by
          // adding a word, shifting left 16 bits, and adding the next word.
          case 1:
          case 2:
          case 3:
            u32SerTemp = 0;
            if (PDITableWorkparset.CheckDataExists(PDIDataNamesEnum.u16_high_u32ProductSerial, ref strError))
            {
              u32SerTemp += Convert.ToUInt32(PDITableWorkparset.FoundSignalsDictionary[PDIDataNamesEnum.u16_high_u32ProductSerial]);
            }
            // The shift runs even when the high word is missing, so the upper 16 bits are then
            // simply 0.
            u32SerTemp <<= 16;
            if (PDITableWorkparset.CheckDataExists(PDIDataNamesEnum.u16_low_u32ProductSerial, ref strError))
            {
              u32SerTemp += Convert.ToUInt32(PDITableWorkparset.FoundSignalsDictionary[PDIDataNamesEnum.u16_low_u32ProductSerial]);
            }
            // With the default hex settings, high 0x0012 and low 0x00AB give "0x1200AB", because
            // "X" does not pad.
            _dictionary.Add(strFormatedProductSerial, strCommon0 + u32SerTemp.ToString(strCommon1));

            u64SerTemp = 0;
            // Only versions 1 and 2 have nr2 words, and they supply the upper 32 bits. With nr2 =
            // 0x0001, 0x0002 and nr1 = 0x0003, 0x0004 the result is 0x0001000200030004, printed as
            // "0x1000200030004".
            if (PDITableWorkparset.i32Version < 3)
            {
              if (PDITableWorkparset.CheckDataExists(PDIDataNamesEnum.u16_high_u32_nr2_dspnumber, ref strError))
              {
                u64SerTemp += Convert.ToUInt64(PDITableWorkparset.FoundSignalsDictionary[PDIDataNamesEnum.u16_high_u32_nr2_dspnumber]);
              }
              u64SerTemp <<= 16;
              if (PDITableWorkparset.CheckDataExists(PDIDataNamesEnum.u16_low_u32_nr2_dspnumber, ref strError))
              {
                u64SerTemp += Convert.ToUInt64(PDITableWorkparset.FoundSignalsDictionary[PDIDataNamesEnum.u16_low_u32_nr2_dspnumber]);
              }
              u64SerTemp <<= 16;
            }
            // For version 3, u64SerTemp is still 0 here, so the DSP number has only 32 bits.
            if (PDITableWorkparset.CheckDataExists(PDIDataNamesEnum.u16_high_u32_nr1_dspnumber, ref strError))
            {
              u64SerTemp += Convert.ToUInt64(PDITableWorkparset.FoundSignalsDictionary[PDIDataNamesEnum.u16_high_u32_nr1_dspnumber]);
            }
            u64SerTemp <<= 16;
            if (PDITableWorkparset.CheckDataExists(PDIDataNamesEnum.u16_low_u32_nr1_dspnumber, ref strError))
            {
              u64SerTemp += Convert.ToUInt64(PDITableWorkparset.FoundSignalsDictionary[PDIDataNamesEnum.u16_low_u32_nr1_dspnumber]);
            }
            _dictionary.Add(strFormatedDspNumber, strCommon0 + u64SerTemp.ToString(strCommon1));

            u64SerTemp = 0;
            // The RFE number repeats the DSP pattern, with the rfenummber words as nr2 and the
            // rfenumber words as nr1.
            if (PDITableWorkparset.i32Version < 3)
            {
              if (PDITableWorkparset.CheckDataExists(PDIDataNamesEnum.u16_high_u32_nr2_rfenummber, ref strError))
              {
                u64SerTemp += Convert.ToUInt64(PDITableWorkparset.FoundSignalsDictionary[PDIDataNamesEnum.u16_high_u32_nr2_rfenummber]);
              }
              u64SerTemp <<= 16;
              if (PDITableWorkparset.CheckDataExists(PDIDataNamesEnum.u16_low_u32_nr2_rfenummber, ref strError))
              {
                u64SerTemp += Convert.ToUInt64(PDITableWorkparset.FoundSignalsDictionary[PDIDataNamesEnum.u16_low_u32_nr2_rfenummber]);
              }
              u64SerTemp <<= 16;
            }
            if (PDITableWorkparset.CheckDataExists(PDIDataNamesEnum.u16_high_u32_nr1_rfenumber, ref strError))
            {
              u64SerTemp += Convert.ToUInt64(PDITableWorkparset.FoundSignalsDictionary[PDIDataNamesEnum.u16_high_u32_nr1_rfenumber]);
            }
            u64SerTemp <<= 16;
            if (PDITableWorkparset.CheckDataExists(PDIDataNamesEnum.u16_low_u32_nr1_rfenumber, ref strError))
            {
              u64SerTemp += Convert.ToUInt64(PDITableWorkparset.FoundSignalsDictionary[PDIDataNamesEnum.u16_low_u32_nr1_rfenumber]);
            }
            _dictionary.Add(strFormatedRFENumber, strCommon0 + u64SerTemp.ToString(strCommon1));
            break;

          // Version 5 uses fixed widths: "X8" pads to at least eight hex digits, "X2" to two and
          // "X4" to four. When bGetAllAsDecimal is true, only the 0x prefix is dropped from these
          // entries and the digits stay hex.
          case 5:
            _dictionary.Add(strFormatedProductSerial, TwoU16ToU32DataSafeToString(PDITableWorkparset, ref strError, strCommon0, "X8", PDIDataNamesEnum.HighWord32BitProductIdSerial, PDIDataNamesEnum.LowWord32BitProductIdSerial));
            _dictionary.Add(strFormatedHWGeneration, UInt16DataSafeToString(PDITableWorkparset, ref strError, strCommon0, "X2", PDIDataNamesEnum.TMIBHWGeneration));
            // With "X8" the 64-bit modification is padded to at least eight digits but can be
            // longer. Words 0, 1, 2, 3 give 0x100020003, printed as "0x100020003".
            _dictionary.Add(strFormatedHWModifikation, FourU16ToU64DataSafeToString(PDITableWorkparset, ref strError, strCommon0, "X8", PDIDataNamesEnum.HighU32Number2TMIBModification, PDIDataNamesEnum.LowU32Number2TMIBModification,
                                                                                                                                                PDIDataNamesEnum.HighU32Number1TMIBModification, PDIDataNamesEnum.LowU32Number1TMIBModification));
            _dictionary.Add(strFormatedHWRevision, UInt16DataSafeToString(PDITableWorkparset, ref strError, strCommon0, "X2", PDIDataNamesEnum.TMIBRevisionsStufe));
            _dictionary.Add(strFormatedSoftwareProperties, TwoU16ToU32DataSafeToString(PDITableWorkparset, ref strError, strCommon0, "X8", PDIDataNamesEnum.HighWord32BitSoftwareeigenschaften, PDIDataNamesEnum.LowWord32BitSoftwareeigenschaften));
            // CAN and RS485 ids never get a prefix and are always three-digit decimal, so 5 prints
            // as "005".
            _dictionary.Add(strFormatedCanID, UInt16DataSafeToString(PDITableWorkparset, ref strError, string.Empty, "D3", PDIDataNamesEnum.u16_can_id));
            _dictionary.Add(strFormatedRS485ID, UInt16DataSafeToString(PDITableWorkparset, ref strError, string.Empty, "D3", PDIDataNamesEnum.u16_rs485_id));
            // The build date follows the software properties so that, if the date throws, the
            // entries above are already in the dictionary.
            int iYear = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.YearDateOfBuild);
            int iMonth = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.MonthDateOfBuild);
            int DDate = UInt16GetDataSafe(PDITableWorkparset, ref strError, PDIDataNamesEnum.DayDateOfBuild);
            // A missing or impossible date throws here and is caught below. Every key after this
            // point, from the IPv4 target to the checksum, is then left out of the dictionary.
            DateTime Ddt = new DateTime(iYear, iMonth, DDate);
            // ToShortDateString follows the current culture, so the same date can print
            // differently on different machines.
            _dictionary.Add(strFormatedDateOfBuild, Ddt.ToShortDateString());
            // Each octet is three-digit decimal, so a byte 7 prints as "007"; the four octets are
            // joined by dots with Byte3 first.
            _dictionary.Add(strFormatedIPv4Target, BytesToIPv4String(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv4_Target_Byte3,
                                                                                                       PDIDataNamesEnum.ETH_IPv4_Target_Byte2,
                                                                                                       PDIDataNamesEnum.ETH_IPv4_Target_Byte1,
                                                                                                       PDIDataNamesEnum.ETH_IPv4_Target_Byte0));
            _dictionary.Add(strFormatedIPv4Source, BytesToIPv4String(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv4_Source_Byte3,
                                                                                                       PDIDataNamesEnum.ETH_IPv4_Source_Byte2,
                                                                                                       PDIDataNamesEnum.ETH_IPv4_Source_Byte1,
                                                                                                       PDIDataNamesEnum.ETH_IPv4_Source_Byte0));
            _dictionary.Add(strFormatedIPv4SubNetMask, BytesToIPv4String(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv4_SubNetMask_Byte3,
                                                                                                           PDIDataNamesEnum.ETH_IPv4_SubNetMask_Byte2,
                                                                                                           PDIDataNamesEnum.ETH_IPv4_SubNetMask_Byte1,
                                                                                                           PDIDataNamesEnum.ETH_IPv4_SubNetMask_Byte0));
            _dictionary.Add(strFormatedIPv4Gateway, BytesToIPv4String(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv4_Gateway_Byte3,
                                                                                                       PDIDataNamesEnum.ETH_IPv4_Gateway_Byte2,
                                                                                                       PDIDataNamesEnum.ETH_IPv4_Gateway_Byte1,
                                                                                                       PDIDataNamesEnum.ETH_IPv4_Gateway_Byte0));
            // The port has no prefix and no padding, so 8080 prints as "8080".
            _dictionary.Add(strFormatedIPv4Port, UInt16DataSafeToString(PDITableWorkparset, ref strError, string.Empty, string.Empty, PDIDataNamesEnum.ETH_IPv4_Port));
            // Six uppercase two-digit hex bytes joined by hyphens, high word first. A high word of
            // 0x1A2B makes the first two groups "1A-2B".
            _dictionary.Add(strFormatedMACAddress, WordsToMACAddressString(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_MAC_Adresse_high_word,
                                                                                                             PDIDataNamesEnum.ETH_MAC_Adresse_middle_word,
                                                                                                             PDIDataNamesEnum.ETH_MAC_Adresse_low_word));
            // Groups are lowercase four-digit hex joined by colons, with no :: shortening. All
            // eight groups appear even when they are zero.
            _dictionary.Add(strFormatedIPv6Target, WordsToIPv6String(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv6_Target_word7,
                                                                                                        PDIDataNamesEnum.ETH_IPv6_Target_word6,
                                                                                                        PDIDataNamesEnum.ETH_IPv6_Target_word5,
                                                                                                        PDIDataNamesEnum.ETH_IPv6_Target_word4,
                                                                                                        PDIDataNamesEnum.ETH_IPv6_Target_word3,
                                                                                                        PDIDataNamesEnum.ETH_IPv6_Target_word2,
                                                                                                        PDIDataNamesEnum.ETH_IPv6_Target_word1,
                                                                                                        PDIDataNamesEnum.ETH_IPv6_Target_word0));
            _dictionary.Add(strFormatedIPv6Source, WordsToIPv6String(PDITableWorkparset, ref strError, PDIDataNamesEnum.ETH_IPv6_Source_word7,
                                                                                                        PDIDataNamesEnum.ETH_IPv6_Source_word6,
                                                                                                        PDIDataNamesEnum.ETH_IPv6_Source_word5,
                                                                                                        PDIDataNamesEnum.ETH_IPv6_Source_word4,
                                                                                                        PDIDataNamesEnum.ETH_IPv6_Source_word3,
                                                                                                        PDIDataNamesEnum.ETH_IPv6_Source_word2,
                                                                                                        PDIDataNamesEnum.ETH_IPv6_Source_word1,
                                                                                                        PDIDataNamesEnum.ETH_IPv6_Source_word0));
            // These four words print as four-digit uppercase hex, with the 0x prefix unless
            // bGetAllAsDecimal is set.
            _dictionary.Add(strFormatedEthernetTcpServer, UInt16DataSafeToString(PDITableWorkparset, ref strError, strCommon0, "X4", PDIDataNamesEnum.ETH_TCP_Server));
            _dictionary.Add(strFormatedReservedWord0, UInt16DataSafeToString(PDITableWorkparset, ref strError, strCommon0, "X4", PDIDataNamesEnum.ReservedWord0));
            _dictionary.Add(strFormatedStartPattern, UInt16DataSafeToString(PDITableWorkparset, ref strError, strCommon0, "X4", PDIDataNamesEnum.u16_start_pattern));
            _dictionary.Add(strFormatedDataChecksum, UInt16DataSafeToString(PDITableWorkparset, ref strError, strCommon0, "X4", PDIDataNamesEnum.DatenCRCSumme));
            break;

            // Version 7 reads the product and DSP serials as single entries through
            // Convert.ToUInt32 and Convert.ToUInt64. A stored value outside the target range
            // throws and is caught below.
            case 7:
              u32SerTemp = 0;
              if (PDITableWorkparset.CheckDataExists(PDIDataNamesEnum.u32_product_serial, ref strError))
              {
                u32SerTemp = Convert.ToUInt32(PDITableWorkparset.FoundSignalsDictionary[PDIDataNamesEnum.u32_product_serial]);
              }
              _dictionary.Add(strFormatedProductSerial, strCommon0 + u32SerTemp.ToString(strCommon1));

              u64SerTemp = 0;
              if (PDITableWorkparset.CheckDataExists(PDIDataNamesEnum.u32_dsp_serial, ref strError))
              {
                u64SerTemp = Convert.ToUInt64(PDITableWorkparset.FoundSignalsDictionary[PDIDataNamesEnum.u32_dsp_serial]);
              }
              _dictionary.Add(strFormatedDspNumber, strCommon0 + u64SerTemp.ToString(strCommon1));

              u64SerTemp = 0;
              // Here the shift sits inside the check, so a missing hi half leaves the lo half
              // alone as the value. Hi 0x0001 and lo 0x0002 give 0x10002.
              if (PDITableWorkparset.CheckDataExists(PDIDataNamesEnum.u16_hi__u32_rf_serial, ref strError))
              {
                u64SerTemp += Convert.ToUInt64(PDITableWorkparset.FoundSignalsDictionary[PDIDataNamesEnum.u16_hi__u32_rf_serial]);
                u64SerTemp <<= 16;
              }
              if (PDITableWorkparset.CheckDataExists(PDIDataNamesEnum.u16_lo__u32_rf_serial, ref strError))
              {
                u64SerTemp += Convert.ToUInt64(PDITableWorkparset.FoundSignalsDictionary[PDIDataNamesEnum.u16_lo__u32_rf_serial]);
              }
              _dictionary.Add(strFormatedRFENumber, strCommon0 + u64SerTemp.ToString(strCommon1));
            break;

          // Versions 4, 6 and unknown numbers return only the version entry.
          default:
            break;
        }  
      }
      catch (Exception e)
      {
        // Keys added before the exception stay in the returned dictionary, so the caller may
        // receive a partial set.
        strError += "PDI Table Workparset, GetFormatedValues() Could not convert object(s) formated form, exception = " + e.ToString();
      }
      return _dictionary;
    }

    /// <summary>
    /// Joins four entries with dots, Byte3 first, each as three-digit decimal. A missing entry
    /// prints as "000", and a value above 999 prints with more digits.
    /// </summary>
    private static string BytesToIPv4String(GeneralPDITableInterpretedparsetClass PDITableWorkparset, ref string strError, PDIDataNamesEnum eByte3, PDIDataNamesEnum eByte2, PDIDataNamesEnum eByte1, PDIDataNamesEnum eByte0)
    {
      return string.Empty + UInt16DataSafeToString(PDITableWorkparset, ref strError, string.Empty, "D3", eByte3) + "."
                          + UInt16DataSafeToString(PDITableWorkparset, ref strError, string.Empty, "D3", eByte2) + "."
                          + UInt16DataSafeToString(PDITableWorkparset, ref strError, string.Empty, "D3", eByte1) + "."
                          + UInt16DataSafeToString(PDITableWorkparset, ref strError, string.Empty, "D3", eByte0);
    }
    /// <summary>
    /// Joins eight entries with colons, word7 first, each as lowercase four-digit hex. A missing
    /// word appears as "0000".
    /// </summary>
    private static string WordsToIPv6String(GeneralPDITableInterpretedparsetClass PDITableWorkparset, ref string strError, PDIDataNamesEnum eWord7, PDIDataNamesEnum eWord6, PDIDataNamesEnum eWord5, PDIDataNamesEnum eWord4, PDIDataNamesEnum eWord3, PDIDataNamesEnum eWord2, PDIDataNamesEnum eWord1, PDIDataNamesEnum eWord0)
    {
      return string.Empty + UInt16DataSafeToString(PDITableWorkparset, ref strError, string.Empty, "x4", eWord7) + ":"
                          + UInt16DataSafeToString(PDITableWorkparset, ref strError, string.Empty, "x4", eWord6) + ":"
                          + UInt16DataSafeToString(PDITableWorkparset, ref strError, string.Empty, "x4", eWord5) + ":"
                          + UInt16DataSafeToString(PDITableWorkparset, ref strError, string.Empty, "x4", eWord4) + ":"
                          + UInt16DataSafeToString(PDITableWorkparset, ref strError, string.Empty, "x4", eWord3) + ":"
                          + UInt16DataSafeToString(PDITableWorkparset, ref strError, string.Empty, "x4", eWord2) + ":"
                          + UInt16DataSafeToString(PDITableWorkparset, ref strError, string.Empty, "x4", eWord1) + ":"
                          + UInt16DataSafeToString(PDITableWorkparset, ref strError, string.Empty, "x4", eWord0);
    }
    /// <summary>
    /// Splits each of the three words into high and low bytes and prints all six as uppercase
    /// two-digit hex. They are joined by "-", high word first and high byte first within a word;
    /// only the final byte has no trailing separator.
    /// </summary>
    private static string WordsToMACAddressString(GeneralPDITableInterpretedparsetClass PDITableWorkparset, ref string strError, PDIDataNamesEnum eHighWord, PDIDataNamesEnum eMiddleWord, PDIDataNamesEnum eLowWord)
    {
      string strRet = string.Empty;
      string strFormat = "X2";
      string strSeperator = "-";
      UInt16 u16LowByte = 0;
      UInt16 u16HighByte = 0;
      WordToBytes(PDITableWorkparset, ref strError, eHighWord, out u16HighByte, out u16LowByte);
      // Every group but the last ends with a separator, so the result has exactly five hyphens.
      strRet += u16HighByte.ToString(strFormat) + strSeperator + u16LowByte.ToString(strFormat) + strSeperator;

      WordToBytes(PDITableWorkparset, ref strError, eMiddleWord, out u16HighByte, out u16LowByte);
      strRet += u16HighByte.ToString(strFormat) + strSeperator + u16LowByte.ToString(strFormat) + strSeperator;

      WordToBytes(PDITableWorkparset, ref strError, eLowWord, out u16HighByte, out u16LowByte);
      strRet += u16HighByte.ToString(strFormat) + strSeperator + u16LowByte.ToString(strFormat);
      return strRet;
    }
    private static void WordToBytes(GeneralPDITableInterpretedparsetClass PDITableWorkparset, ref string strError, PDIDataNamesEnum eWord, out UInt16 HighByte, out UInt16 LowByte)
    {
      // The 0xFF mask keeps one byte. The low byte is taken first, then the word is shifted right
      // by 8 so the same mask yields the high byte; for 0x1A2B, LowByte is 0x2B and HighByte is
      // 0x1A.
      UInt16 temp = 0xFF;
      UInt16 u16Temp = UInt16GetDataSafe(PDITableWorkparset, ref strError, eWord);
		  LowByte = (UInt16)(u16Temp & temp);
		  u16Temp >>= 8;
		  HighByte = (UInt16)(u16Temp & temp);
    }

    /// <summary>
    /// The prefix is prepended as given and the format goes straight to UInt16.ToString, so an
    /// empty format gives plain decimal.
    /// </summary>
    private static string UInt16DataSafeToString(GeneralPDITableInterpretedparsetClass PDITableWorkparset, ref string strError, string strNumberPrestring, string strNumberFormat, PDIDataNamesEnum eTemp)
    {
      return strNumberPrestring + UInt16GetDataSafe(PDITableWorkparset, ref strError, eTemp).ToString(strNumberFormat);
    }
    /// <summary>
    /// Returns 0 when CheckDataExists reports the entry missing; that check also receives strError
    /// by reference. Convert.ToUInt16 throws OverflowException for values outside 0 to 65535 and
    /// InvalidCastException for objects it cannot convert. Callers rely on their own try/catch for
    /// these.
    /// </summary>
    private static UInt16 UInt16GetDataSafe(GeneralPDITableInterpretedparsetClass PDITableWorkparset, ref string strError, PDIDataNamesEnum eDataName)
    {
      UInt16 u16Ret = 0;
      if (PDITableWorkparset.CheckDataExists(eDataName, ref strError))
      {
        // Adding to 0 gives the converted value unchanged.
        u16Ret += Convert.ToUInt16(PDITableWorkparset.FoundSignalsDictionary[eDataName]);
      }
      return u16Ret;
    }

    /// <summary>
    /// Formats the rejoined 32-bit value with the given prefix and format, e.g. prefix "0x" and
    /// "X8" turn 0x0012ABCD into "0x0012ABCD".
    /// </summary>
    private static string TwoU16ToU32DataSafeToString(GeneralPDITableInterpretedparsetClass PDITableWorkparset, ref string strError, string strNumberPrestring, string strNumberFormat, PDIDataNamesEnum eDataNameHighWord, PDIDataNamesEnum eDataNameLowWord)
    {
      return strNumberPrestring + TwoU16ToU32GetDataSafe(PDITableWorkparset, ref strError, eDataNameHighWord, eDataNameLowWord).ToString(strNumberFormat);
    }
    private static UInt32 TwoU16ToU32GetDataSafe(GeneralPDITableInterpretedparsetClass PDITableWorkparset, ref string strError, PDIDataNamesEnum eDataNameHighWord, PDIDataNamesEnum eDataNameLowWord)
    {
      // Cast to UInt32 before shifting so the high word lands in bits 16 to 31; high 0xABCD and
      // low 0x0123 give 0xABCD0123. The high word is read first, so any error text for it comes
      // first in strError.
      UInt32 u32Temp = ((UInt32)UInt16GetDataSafe(PDITableWorkparset, ref strError, eDataNameHighWord)) << 16;
      u32Temp += UInt16GetDataSafe(PDITableWorkparset, ref strError, eDataNameLowWord);
      return u32Temp;
    }

    /// <summary>
    /// Same as the 32-bit variant but for four words, so the format string decides the minimum
    /// width only.
    /// </summary>
    private static string FourU16ToU64DataSafeToString(GeneralPDITableInterpretedparsetClass PDITableWorkparset, ref string strError, string strNumberPrestring, string strNumberFormat, PDIDataNamesEnum eDataNameHighWord2, PDIDataNamesEnum eDataNameLowWord2, PDIDataNamesEnum eDataNameHighWord1, PDIDataNamesEnum eDataNameLowWord1)
    {
      return strNumberPrestring + FourU16ToU64GetDataSafe(PDITableWorkparset, ref strError, eDataNameHighWord2, eDataNameLowWord2, eDataNameHighWord1, eDataNameLowWord1).ToString(strNumberFormat);
    }
    /// <summary>
    /// Accumulates in a UInt64 with three 16-bit shifts. HighWord2 ends in bits 48 to 63, LowWord2
    /// in 32 to 47, HighWord1 in 16 to 31 and LowWord1 in 0 to 15.
    /// </summary>
    private static UInt64 FourU16ToU64GetDataSafe(GeneralPDITableInterpretedparsetClass PDITableWorkparset, ref string strError, PDIDataNamesEnum eDataNameHighWord2, PDIDataNamesEnum eDataNameLowWord2, PDIDataNamesEnum eDataNameHighWord1, PDIDataNamesEnum eDataNameLowWord1)
    {
      UInt64 u64Temp = ((UInt64)UInt16GetDataSafe(PDITableWorkparset, ref strError, eDataNameHighWord2)) << 16;
      u64Temp += UInt16GetDataSafe(PDITableWorkparset, ref strError, eDataNameLowWord2);
      u64Temp <<= 16;
      u64Temp += UInt16GetDataSafe(PDITableWorkparset, ref strError, eDataNameHighWord1);
      u64Temp <<= 16;
      u64Temp += UInt16GetDataSafe(PDITableWorkparset, ref strError, eDataNameLowWord1);
      return u64Temp;
    }
    #endregion

    #region ICloneable Members
    /// <summary>
    /// Returns the result of CloneSpecific, typed as object for ICloneable.
    /// </summary>
    public Object Clone()
    {
      return CloneSpecific();
    }

    /// <summary>
    /// MemberwiseClone copies every field, so the copy would otherwise share FoundSignalsDictionary
    /// with the original. Giving it a new dictionary filled with the original's entries lets either
    /// object add or remove entries without affecting the other. The stored value references
    /// themselves are shared, as are other reference fields such as the expected-entry list.
    /// </summary>
    public GeneralPDITableInterpretedparsetClass CloneSpecific()
    {
      // The as-cast does not yield null here because MemberwiseClone returns an object of the same
      // runtime type, which is this class or a subclass.
      GeneralPDITableInterpretedparsetClass pdiPCTabelWorkparset = MemberwiseClone() as GeneralPDITableInterpretedparsetClass;
      pdiPCTabelWorkparset.FoundSignalsDictionary = new Dictionary<PDIDataNamesEnum, object>();
      foreach (KeyValuePair<PDIDataNamesEnum, object> _OKeyValuePair in FoundSignalsDictionary)
      {
        // Keys are unique in the source dictionary, so Add cannot meet a duplicate.
        pdiPCTabelWorkparset.FoundSignalsDictionary.Add(_OKeyValuePair.Key, _OKeyValuePair.Value);
      }
      return pdiPCTabelWorkparset;
    }
    #endregion



  }
}
