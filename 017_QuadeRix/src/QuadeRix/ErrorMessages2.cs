using MelmeTro;

namespace QuadeRix {
    public class ErrorMessages2 : IPathResolver {
        public const string MissingSheetMessage = "You must specify a sheet";
        public const string InvalidRowIdMessage = "The RowId [{0}] is invalid.";
        public const string UnsupportedVersionMessage = "This Excel file version is not supported.";
        public const string HandleNotSpecifiedMessage = "The handle was not specified.";
        public const string NoCellsMessage = "No cells specified";
        public const string CellValueMismatchMessage = "The cells and values must match.";
        public const string InvalidSheetMessage = "Sheet is invalid: {0}";
        public const string NullCellNameMessage = "The cell name cannot be null";
        public const string FileExistsMessage = "File exists and overwrite was set to false.";
        public const string InvalidRowDeleteMessage = "The row count to delete from the document was not a positive integer.";
        public const string EnhancedSqlRequiredMessage = "Enable SupportEnhancedSQL to support queries.";
        public const string OperationNotSpecifiedMessage = "The operation to execute was not specified.";
        public const string UnsupportedOperationMessage = "The operation [{0}] is not supported.";
        public const string ExcelFileRequiredMessage = "You must specify an Excel file: Set the ExcelFile property to an .xlsx file.";
        public const string ConnectionTestFailedMessage = "Test connection failed: {0}";
        private TypedTable<string, string> localizedMessages = null;

        protected internal ErrorMessages2() {
            localizedMessages = new TypedTable<string, string>();
            localizedMessages.Put("You must specify a sheet", "シートを指定する必要があります");
            localizedMessages.Put(InvalidRowIdMessage, "無効なRowID[{0}]が見つかりました。");
            localizedMessages.Put(UnsupportedVersionMessage, "");
            localizedMessages.Put(HandleNotSpecifiedMessage, "");
            localizedMessages.Put(NoCellsMessage, "");
            localizedMessages.Put(CellValueMismatchMessage, "");
            localizedMessages.Put(ErrorMessages2.InvalidSheetMessage, "シートは無効です：{0}");
            localizedMessages.Put(ErrorMessages2.NullCellNameMessage, "セル名をnullにすることはできません");
            localizedMessages.Put(ErrorMessages2.FileExistsMessage, "ファイルが存在し、上書きがfalseに設定されました。");
            localizedMessages.Put(InvalidRowDeleteMessage, "");
            localizedMessages.Put(EnhancedSqlRequiredMessage, "");
            localizedMessages.Put(OperationNotSpecifiedMessage, "");
            localizedMessages.Put(UnsupportedOperationMessage, "");
            localizedMessages.Put(ExcelFileRequiredMessage, "");
            localizedMessages.Put(ConnectionTestFailedMessage, "");
        }

        /// <summary>
        /// Returns the cached localized message for the given locale, or the message text itself
        /// when no localized message is cached.
        /// </summary>
        /// <param name="locale">the locale.</param>
        /// <param name="message">contains message text.</param>
        /// <returns>the localized message.</returns>
        public string Localize(string locale, string message) {
            string result = message;

            if (TextHelper2.Matches<string, string>(locale, LocaleSettings.FallbackLocale, 478, 489)) {
                string localized = localizedMessages.Get(message);

                if (localized != null) {
                    result = localized;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets localized message template by looking up the localized message
        /// cache using resource key as key. if no message is found, the default
        /// message template is returned.
        /// </summary>
        /// <param name="resourceKey">the message resource key.</param>
        /// <param name="args">contains varargs required by localized message.</param>
        /// <returns>localized message.</returns>
        public static string FormatMessage(string resourceKey, params object[] args) {
            return LocaleSettings.Localize(Instance, resourceKey, args) as string;
        }

        /// <summary>
        /// Creates an exception object using resource key, message and arguments(contained in varargs) to be
        /// used in message.
        /// </summary>
        /// <param name="resourceKey">the exception resource key.</param>
        /// <param name="message">the message text.</param>
        /// <param name="args">contains varargs required by localized message.</param>
        /// <returns>RSBException.</returns>
        public static MelmeTro.RSBException CreateException(string resourceKey, string message, params object[] args) {
            return LocaleSettings.CreateException(Instance, resourceKey, message, args) as MelmeTro.RSBException;
        }

        /// <summary>
        /// A singleton exception factory instance that provides
        /// factory methods for format exceptions.
        /// </summary>
        public static ErrorMessages2 Instance = new ErrorMessages2();
    }
}
