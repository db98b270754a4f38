/*
 * Turns the numeric error code of a failed COM call into a readable exception. The class holds
 * named HRESULT constants. GetError builds a code-to-name table from the 0x800420xx run of them
 * and looks up the COMException's ErrorCode. On a match, the constant's name becomes the message;
 * otherwise the COM layer's own message is used. The original COMException is always attached as
 * the inner exception, and the table is rebuilt on every call.
 */
namespace OneNoteNativeConnector
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A class of errors.
    /// </summary>
    class Errors
    {
        /// <summary>
        /// Each hex literal is above int.MaxValue, so C# types it as uint, and it needs an
        /// unchecked cast to compare with the signed int in COMException.ErrorCode. For example,
        /// 0x80042000, which is 2147753984 unsigned, becomes -2147213312.
        /// </summary>
        public const int MALFORMED_XML_ERROR = unchecked((int)0x80042000);
        public const int INVALID_XML_ERROR = unchecked((int)0x80042001);
        public const int ERROR_CREATING_SECTION = unchecked((int)0x80042002);
        public const int ERROR_OPENING_SECTION = unchecked((int)0x80042003);
        public const int SECTION_DOES_NOT_EXIST_ERROR = unchecked((int)0x80042004);
        public const int PAGE_DOES_NOT_EXIST_ERROR = unchecked((int)0x80042005);
        public const int FILE_DOES_NOT_EXIST_ERROR = unchecked((int)0x80042006);
        public const int ERROR_INSERTING_IMAGE = unchecked((int)0x80042007);
        public const int ERROR_INSERTING_INK = unchecked((int)0x80042008);
        public const int ERROR_INSERTING_HTML = unchecked((int)0x80042009);
        public const int ERROR_NAVIGATING_TO_PAGE = unchecked((int)0x8004200A);
        public const int SECTION_IS_READ_ONLY = unchecked((int)0x8004200B);
        public const int PAGE_IS_READ_ONLY = unchecked((int)0x8004200C);
        public const int ERROR_INSERTING_OUTLINETEXT = unchecked((int)0x8004200D);
        public const int PAGE_OBJECT_DOES_NOT_EXIST_ON_PAGE = unchecked((int)0x8004200E);
        public const int BINARY_OBJECT_DOES_NOT_EXIST_ON_PAGE = unchecked((int)0x8004200F);
        public const int LAST_MODIFIED_DATE_DID_NOT_MATCH = unchecked((int)0x80042010);
        public const int GROUP_DOES_NOT_EXIST_IN_SECTION = unchecked((int)0x80042011);
        public const int PAGE_NOT_IN_SPECFIED_GROUP = unchecked((int)0x80042012);
        public const int NO_ACTIVE_SELECTION_OR_IP = unchecked((int)0x80042013);
        public const int OBJECT_DOES_NOT_EXIST = unchecked((int)0x80042014);
        public const int NOTEBOOK_DOES_NOT_EXIST = unchecked((int)0x80042015);
        public const int INSERTING_FILE = unchecked((int)0x80042016);
        public const int INVALID_NAME = unchecked((int)0x80042017);
        public const int FOLDER_DOES_NOT_EXIST = unchecked((int)0x80042018);
        public const int INVALID_QUERY = unchecked((int)0x80042019);
        public const int FILE_ALREADY_EXISTS = unchecked((int)0x8004201A);
        public const int SECTION_ENCRYPTED_AND_LOCKED = unchecked((int)0x8004201B);
        public const int DISABLED_BY_POLICY = unchecked((int)0x8004201C);
        public const int NOT_YET_SYNCHRONIZED = unchecked((int)0x8004201D);
        public const int LEGACY_SECTION = unchecked((int)0x8004201E);
        /// <summary>
        /// This code lies outside the consecutive 0x80042000 to 0x8004201E run above and has no
        /// entry in the GetError table, so it reaches callers with the COM message instead of its
        /// name.
        /// </summary>
        public const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        /// <summary>
        /// Returns an exception complementing the error of the specified COM exception.
        /// </summary>
        /// <param name="error">A COM exception.</param>
        /// <returns>An exception.</returns>
        public static Exception GetError(COMException error)
        {
            // Keys must stay distinct because Dictionary.Add throws on a duplicate. A new constant
            // needs its own Add line here before its name can appear in messages.
            Dictionary<int, String> errors = new Dictionary<int, string>();
            errors.Add(MALFORMED_XML_ERROR, "MALFORMED_XML_ERROR");
            errors.Add(INVALID_XML_ERROR, "INVALID_XML_ERROR");
            errors.Add(ERROR_CREATING_SECTION, "ERROR_CREATING_SECTION");
            errors.Add(ERROR_OPENING_SECTION, "ERROR_OPENING_SECTION");
            errors.Add(SECTION_DOES_NOT_EXIST_ERROR, "SECTION_DOES_NOT_EXIST_ERROR");
            errors.Add(PAGE_DOES_NOT_EXIST_ERROR, "PAGE_DOES_NOT_EXIST_ERROR");
            errors.Add(FILE_DOES_NOT_EXIST_ERROR, "FILE_DOES_NOT_EXIST_ERROR");
            errors.Add(ERROR_INSERTING_IMAGE, "ERROR_INSERTING_IMAGE");
            errors.Add(ERROR_INSERTING_INK, "ERROR_INSERTING_INK");
            errors.Add(ERROR_INSERTING_HTML, "ERROR_INSERTING_HTML");
            errors.Add(ERROR_NAVIGATING_TO_PAGE, "ERROR_NAVIGATING_TO_PAGE");
            errors.Add(SECTION_IS_READ_ONLY, "SECTION_IS_READ_ONLY");
            errors.Add(PAGE_IS_READ_ONLY, "PAGE_IS_READ_ONLY");
            errors.Add(ERROR_INSERTING_OUTLINETEXT, "ERROR_INSERTING_OUTLINETEXT");
            errors.Add(PAGE_OBJECT_DOES_NOT_EXIST_ON_PAGE, "PAGE_OBJECT_DOES_NOT_EXIST_ON_PAGE");
            errors.Add(BINARY_OBJECT_DOES_NOT_EXIST_ON_PAGE, "BINARY_OBJECT_DOES_NOT_EXIST_ON_PAGE");
            errors.Add(LAST_MODIFIED_DATE_DID_NOT_MATCH, "LAST_MODIFIED_DATE_DID_NOT_MATCH");
            errors.Add(GROUP_DOES_NOT_EXIST_IN_SECTION, "GROUP_DOES_NOT_EXIST_IN_SECTION");
            errors.Add(PAGE_NOT_IN_SPECFIED_GROUP, "PAGE_NOT_IN_SPECFIED_GROUP");
            errors.Add(NO_ACTIVE_SELECTION_OR_IP, "NO_ACTIVE_SELECTION_OR_IP");
            errors.Add(OBJECT_DOES_NOT_EXIST, "OBJECT_DOES_NOT_EXIST");
            errors.Add(NOTEBOOK_DOES_NOT_EXIST, "NOTEBOOK_DOES_NOT_EXIST");
            errors.Add(INSERTING_FILE, "INSERTING_FILE");
            errors.Add(INVALID_NAME, "INVALID_NAME");
            errors.Add(FOLDER_DOES_NOT_EXIST, "FOLDER_DOES_NOT_EXIST");
            errors.Add(INVALID_QUERY, "INVALID_QUERY");
            errors.Add(FILE_ALREADY_EXISTS, "FILE_ALREADY_EXISTS");
            errors.Add(SECTION_ENCRYPTED_AND_LOCKED, "SECTION_ENCRYPTED_AND_LOCKED");
            errors.Add(DISABLED_BY_POLICY, "DISABLED_BY_POLICY");
            errors.Add(NOT_YET_SYNCHRONIZED, "NOT_YET_SYNCHRONIZED");
            errors.Add(LEGACY_SECTION, "LEGACY_SECTION");
            String message;
            // The lookup uses the raw signed code, so it only matches constants stored through the
            // same unchecked cast. A null error fails here with NullReferenceException when
            // ErrorCode is read.
            if (!errors.TryGetValue(error.ErrorCode, out message))
            {
                // Codes without a table entry keep whatever text the COM layer supplied.
                message = error.Message;
            }
            // Wrapping gives callers the constant name as Message, while InnerException still
            // holds the COMException with its ErrorCode and stack trace.
            return new Exception(message, error);
        }
    }
}
