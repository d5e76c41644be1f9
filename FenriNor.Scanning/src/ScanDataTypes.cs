/*
 * Lists the symbologies and tag types a read can carry, each beside the native packet type it
 * corresponds to. No member has an explicit value, so each member's number is its position counted
 * from zero. The order of the whole list is what must line up with the native enumeration.
 */
namespace FenriNor.Scanning
{
    /// <summary>
    /// Interfaces with <see cref="FenriNor.Interop.DLLDatamanDotNETWrap.GetAllocatedPacket"/>, which requires it to match the Datalogic equivalent (DLPacketType).
    /// </summary>
    public enum ScanDataTypes
	{
		/// <summary>
		/// Value 0, also the type given to ScanData built with the parameterless constructor, so it
		/// is the default for a read whose type is not known.
		/// </summary>
		Unknown,			// NONE
		/// <summary>
		/// Value 1; each following member is one higher, so inserting, removing or reordering any
		/// member shifts the number of every member after it.
		/// </summary>
		Aztec,			// PKT_AZTEC_DATA
		BooklandEAN,			// PKT_BOOKLAND_EAN_DATA
		Codabar,			// PKT_CODABAR_DATA
		Codablock,			// PKT_CODABLOCK_DATA
		Code11,			// PKT_CODE_11_DATA
		Code32,			// PKT_CODE_32_DATA
		Code39,			// PKT_CODE_39_DATA
		Code39FullASCII,			// PKT_CODE_39_FULL_ASCII_DATA
		Code39MesaComposite,			// PKT_CODE_39_MESA_COMPOSITE_DATA
		Code49,			// PKT_CODE_49_DATA
		Code93,			// PKT_CODE_93_DATA
		Code93MesaComposite,			// PKT_CODE_93_MESA_COMPOSITE_DATA
		Code128,			// PKT_CODE_128_DATA
		Code128ISBT,			// PKT_CODE_128_ISBT_DATA
		Code128MesaComposite,			// PKT_CODE_128_MESA_COMPOSITE_DATA
		Code16K,			// PKT_CODE_16K_DATA
		CompositeAB,			// PKT_COMPOSITE_A_B_DATA
		CompositeC,			// PKT_COMPOSITE_C_DATA
		CouponCode,			// PKT_COUPON_CODE_DATA
		CueCode,			// PKT_CUE_CODE_DATA
		DataMatrix,			// PKT_DATA_MATRIX_DATA
		EAN8,			// PKT_EAN_8_DATA
		EAN8with2supps,			// PKT_EAN_8_WITH_2_SUPS_DATA
		EAN8with5supps,			// PKT_EAN_8_WITH_5_SUPS_DATA
		EAN13,			// PKT_EAN_13_DATA
		EAN13with2supps,			// PKT_EAN_13_WITH_2_SUPS_DATA
		EAN13with5supps,			// PKT_EAN_13_WITH_5_SUPS_DATA
		EAN128,			// PKT_EAN_128_DATA
		EANMesaComposite,			// PKT_EAN_MESA_COMPOSITE_DATA
		EANUPC,			// PKT_EAN_UCC_DATA
		EANUPCwith2supps,			// PKT_EAN_UCC_WITH_2_SUPS_DATA
		Discrete2Of5,			// PKT_DISCRETE_2_OF_5_DATA
		IATA2Of5,			// PKT_IATA_2_OF_5_DATA
		Industrial2Of5,			// PKT_INDUSTRIAL_2_OF_5_DATA
		Interleaved2Of5,			// PKT_INTERLEAVED_2_OF_5_DATA
		Interleaved2Of5MesaComposite,			// PKT_INTERLEAVED_2_OF_5_MESA_COMPOSITE_DATA
		ISBT,			// PKT_ISBT_CONCATENATION_DATA
		Matrix2of5,			// PKT_MATRIX_2_OF_5_DATA
		PDF417,			// PKT_PDF_417_DATA
		MicroPDF,			// PKT_MICRO_PDF_417_DATA
		MacroPDF,			// PKT_MACRO_PDF_417_DATA
		MacroMicroPDF,			// PKT_MACRO_MICRO_PDF_417_DATA
		MaxiCode,			// PKT_MAXICODE_DATA
		MSIPlessey,			// PKT_MSI_PLESSEY_DATA
		Plessey,			// PKT_PLESSEY_DATA
		PosiCode,			// PKT_POSICODE_DATA
		/// <summary>
		/// OCRA, OCRB and OCRFont, values 47 to 49, are optical character recognition reads rather
		/// than barcodes.
		/// </summary>
		OCRA,			// PKT_OCR_A_DATA
		OCRB,			// PKT_OCR_B_DATA
		OCRFont,			// PKT_OCR_FONT_DATA
		ImageLabel,			// PKT_TAG_IMAGE_DATA
		PointerLabel,			// PKT_TAG_POINTER_DATA
		SignatureLabel,			// PKT_TAG_SIGNATURE_DATA
		QRCode,			// PKT_QR_CODE_DATA
		RSS14,			// PKT_RSS_14_DATA
		RSSExpanded,			// PKT_RSS_EXPANDED_DATA
		RSSLimited,			// PKT_RSS_LIMITED_DATA
		Telepen,			// PKT_TELEPEN_DATA
		TLC39,			// PKT_TLC_39_DATA
		TriopticCode39,			// PKT_TRIOPTIC_CODE_39_DATA
		UPCA,			// PKT_UPC_A_DATA
		UPCAwith2supps,			// PKT_UPC_A_WITH_2_SUPS_DATA
		UPCAwith5supps,			// PKT_UPC_A_WITH_5_SUPS_DATA
		UPCE,			// PKT_UPC_E_DATA
		UPCE0,			// PKT_UPC_E0_DATA
		UPCE0with2supps,			// PKT_UPC_E0_WITH_2_SUPS_DATA
		UPCE0with5supps,			// PKT_UPC_E0_WITH_5_SUPS_DATA
		UPCE1,			// PKT_UPC_E1_DATA
		UPCE1with2supps,			// PKT_UPC_E1_WITH_2_SUPS_DATA
		UPCE1with5supps,			// PKT_UPC_E1_WITH_5_SUPS_DATA
		UPCMesaComposite,			// PKT_UPC_MESA_COMPOSITE_DATA
		WebCode,			// PKT_WEB_CODE_DATA
		/// <summary>
		/// AustralianPostal through USPSPostNet are postal barcode symbologies, values 72 to 80.
		/// </summary>
		AustralianPostal,			// PKT_AUSTRALIAN_POSTAL_DATA
		CanadianPostal,			// PKT_CANADIAN_POSTAL_DATA
		ChinesePostal,			// PKT_CHINESE_POSTAL_DATA
		DutchPostal,			// PKT_DUTCH_POSTAL_DATA
		JapanesePostal,			// PKT_JAPANESE_POSTAL_DATA
		KoreanPostal,			// PKT_KOREAN_POSTAL_DATA
		UKPostal,			// PKT_UNITED_KINGDOM_POSTAL_DATA
		USPlanet,			// PKT_USPS_PLANET_DATA
		USPSPostNet,			// PKT_USPS_POSTNET_DATA
		/// <summary>
		/// Value 81; from here to the end the members name RFID tag protocols rather than barcode
		/// symbologies, so ScanData.Type also tells a tag read apart from a barcode read.
		/// </summary>
		EPCClass0,			// PKT_EPC_CLASS_0_DATA
		EPCClass0Plus,			// PKT_EPC_CLASS_0P_DATA
		EPCClass1,			// PKT_EPC_CLASS_1_DATA
		EPCClassG2,			// PKT_EPC_CLASS_G2_DATA
		GemWaveC210,			// PKT_GEMWAVE_C210_DATA
		ICode1,			// PKT_ICODE1
		ISO14443A,			// PKT_ISO_14443_A_DATA
		ISO14443B,			// PKT_ISO_14443_B_DATA
		ISO15693,			// PKT_ISO_15693_DATA
		Picotag,			// PKT_PICOTAG_DATA
		/// <summary>
		/// Value 91; it occupies a position like any other member, so removing it would renumber
		/// TagItHF.
		/// </summary>
		RFU,			// PKT_RFU
		/// <summary>
		/// Value 92, the highest member.
		/// </summary>
		TagItHF			// PKT_TAGIT_HF_DATA
	}
}
