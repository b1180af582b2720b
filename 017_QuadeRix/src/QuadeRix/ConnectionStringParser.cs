using System;

namespace QuadeRix
{

    internal class ConnectionStringParser {

        private const Int32 KeyWordSearch           = 1;
        private const Int32 stateValueSearch        = 2;
        private const Int32 KeyValueNoQuoteSearch   = 3;
        private const Int32 KeyValueQuoteSearch     = 4;
        private const Int32 UserSearch              = 5;
        private const Int32 EndOfValueSearch        = 6;
        private const Int32 SkipWhitespaceSearch    = 7;
        private const Int32 EndValueQuoteSearch     = 8;
        private const Int32 EndNoQuoteSearch        = 9;
        private const Int32 FinalChar               = 10;
        private const Int32 EmptyNoQuote            = 11;

        private TextBuilder _builder;
        private EncryptedContentInfo.OidContext _decomInfo = new EncryptedContentInfo.OidContext();

        public ConnectionStringParser(string connectionString) {
            if (connectionString == null) {
                throw ExceptionFactory.Create("ConnectionStringException", "The connection string is invalid.");
            }
            this._decomInfo.oid = connectionString;
            this._decomInfo.length = 0;
            _builder = new TextBuilder();
        }

        public KeyValueItem ParseEntry() {
            KeyValueItem entry;
            Int32 currentState;
            Int32 length;
            char currentChar;

            if (_decomInfo.length >= _decomInfo.oid.Length)
                return null;

            entry = new KeyValueItem();
            _builder.SetLength(0);
            currentState = KeyWordSearch;
            length = _decomInfo.oid.Length;
            currentChar = '\0';

            while (_decomInfo.length < length) {
                currentChar = _decomInfo.oid[_decomInfo.length];

                switch (currentState) {
                    case KeyWordSearch   :
                        if (';' != currentChar && !Char.IsWhiteSpace(currentChar)) {
                            if (currentChar == '\0') {
                                currentState = EmptyNoQuote;
                            }
                            else if (currentChar == '=') {
                                currentState = KeyValueNoQuoteSearch;
                            }
                            else {
                                currentState = stateValueSearch;
                                _builder.Append(currentChar);
                            }
                        }
                        break;

                    case stateValueSearch      :
                        if (currentChar == '=') {
                            currentState = KeyValueNoQuoteSearch;
                        }
                        else {
                            _builder.Append(currentChar);
                        }
                        break;

                    case KeyValueNoQuoteSearch :
                        if (currentChar == '=') {
                            currentState = stateValueSearch;
                            _builder.Append('=');
                        }
                        else {
                            entry.Name = GetKeyName(_builder);
                            if (entry.Name == null || entry.Name.Length == 0) {
                                throw ExceptionFactory.Create("ConnectionStringException", "Invalid connection string syntax at index: {0}", _decomInfo.length);
                            }
                            if (!IsValidKeyName(entry.Name)) {
                                throw ExceptionFactory.Create("ConnectionStringException", "Invalid connection string key name [{0}]", entry.Name);
                            }
                            _builder.SetLength(0);
                            currentState = KeyValueQuoteSearch;
                        }
                        break;

                    case KeyValueQuoteSearch :
                        break;

                    case UserSearch            :
                        break;

                    case EndOfValueSearch      :
                        if (currentChar == '"') {
                            currentState = SkipWhitespaceSearch;
                        }
                        else {
                            if (currentChar == '\0') {
                                throw ExceptionFactory.Create("ConnectionStringException", "Invalid connection string syntax at index: {0}", _decomInfo.length);
                            }
                            _builder.Append(currentChar);
                        }
                        break;

                    case SkipWhitespaceSearch  :
                        if (currentChar == '"') {
                            currentState = EndOfValueSearch;
                            _builder.Append(currentChar);
                        }
                        else {
                            entry.Value = GetKeyValue(_builder, false);
                            currentState = FinalChar;
                        }
                        break;

                    case EndValueQuoteSearch   :
                        if (currentChar == '\'') {
                            currentState = EndNoQuoteSearch;
                        }
                        else {
                            if (currentChar == '\0') {
                                throw ExceptionFactory.Create("ConnectionStringException", "Invalid connection string syntax at index: {0}", _decomInfo.length);
                            }
                            _builder.Append(currentChar);
                        }
                        break;

                    case EndNoQuoteSearch      :
                        if (currentChar == '\'') {
                            currentState = EndValueQuoteSearch;
                            _builder.Append(currentChar);
                        }
                        else {
                            entry.Value = GetKeyValue(_builder, false);
                            currentState = FinalChar;
                        }
                        break;

                    case FinalChar             :
                        break;

                    case EmptyNoQuote :
                        if (currentChar != '\0' && !Char.IsWhiteSpace(currentChar)) {
                            throw ExceptionFactory.Create("ConnectionStringException", "Invalid connection string syntax at index: {0}", this._decomInfo.length);
                        }
                        break;

                    default:
                        throw ExceptionFactory.Create("ConnectionStringException", "Invalid connection string syntax at index: {0}", this._decomInfo.length);
                }

                if (currentState == UserSearch) {
                    if (currentChar == ';') {
                        break;
                    }
                    _builder.Append(currentChar);
                }
                else if (currentState == KeyValueQuoteSearch) {
                    if (currentChar == '\'') {
                        currentState = EndValueQuoteSearch;
                    }
                    else if (currentChar == '"') {
                        currentState = EndOfValueSearch;
                    }
                    else {
                        if (currentChar == ';' || currentChar == '\0') {
                            break;
                        }
                        if (!Char.IsWhiteSpace(currentChar)) {
                            currentState = UserSearch;
                            _builder.Append(currentChar);
                        }
                    }
                }
                else if (currentState == FinalChar) {
                    if (!Char.IsWhiteSpace(currentChar)) {
                        if (';' == currentChar) {
                            break;
                        }
                        if ('\0' == currentChar) {
                            currentState = EmptyNoQuote;
                        }
                        else {
                            throw ExceptionFactory.Create("ConnectionStringException", "Invalid connection string syntax at index: {0}", this._decomInfo.length);
                        }
                    }
                }

                this._decomInfo.length++;
            }

            switch (currentState) {
                case KeyWordSearch      :
                case KeyValueQuoteSearch :
                case EmptyNoQuote       :
                    break;
                case stateValueSearch   :
                case EndOfValueSearch   :
                case EndValueQuoteSearch :
                    throw ExceptionFactory.Create("ConnectionStringException", "Invalid connection string syntax at index: {0}", _decomInfo.length);
                case KeyValueNoQuoteSearch   :
                    entry.Name = GetKeyName(_builder);
                    if (entry.Name == null || entry.Name.Length == 0) {
                        throw ExceptionFactory.Create("ConnectionStringException", "Invalid connection string syntax at index: {0}", _decomInfo.length);
                    }
                    break;
                case UserSearch         :
                    entry.Value = GetKeyValue(_builder, true);
                    if (entry.Value.Length > 0 && ('\'' == entry.Value[entry.Value.Length - 1] || '"' == entry.Value[entry.Value.Length - 1])) {
                        throw ExceptionFactory.Create("ConnectionStringException", "Invalid connection string syntax at index: {0}", _decomInfo.length);
                    }
                    break;
                case SkipWhitespaceSearch :
                case EndNoQuoteSearch   :
                case FinalChar          :
                    entry.Value = GetKeyValue(_builder, false);
                    break;

                default:
                    throw ExceptionFactory.Create("ConnectionStringException", "Invalid connection string syntax at index: {0}", this._decomInfo.length);
            }
            if (';' == currentChar && this._decomInfo.length < this._decomInfo.oid.Length) {
                this._decomInfo.length++;
            }
            return entry;
        }

        private static string GetKeyName(TextBuilder builder) {
            int end = builder.Length;

            while (0 < end && Char.IsWhiteSpace(builder[end - 1])) {
                end--;
            }
            return FileUtils.ToLowerCase(TextCodec.SubstringOf(builder, 0, end));
        }

        private static string GetKeyValue(TextBuilder builder, bool trim) {
            int end = builder.Length;
            int start = 0;
            if (trim) {
                while (start < end && Char.IsWhiteSpace(builder[start])) {
                    start++;
                }
                while (0 < end && Char.IsWhiteSpace(builder[end - 1])) {
                    end--;
                }
            }
            return TextCodec.SubstringOf(builder, start, end);
        }

        private static bool IsValidKeyName(string name) {
            return name != null &&
                0 < name.Length &&
                ';' != name[0] &&
                !Char.IsWhiteSpace(name[0]) &&
                -1 == name.IndexOf('\0');
        }

        internal sealed class ParserCache {
            internal SocketAdapter Provider;

            internal ParserCache() {
            }
        }
    }
}
