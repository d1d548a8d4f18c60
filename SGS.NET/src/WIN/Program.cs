using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Norvelio.SGS.WIN
{
    public sealed class Program
    {
        /// <summary>
        /// Operations in program order; the byte address of each is the sum of GetByteCount over
        /// those before it, which GetString recomputes while listing. Every constructor and both
        /// workers leave at least one entry here.
        /// </summary>
        private List<Operation> _operations = new List<Operation>();
        private List<GenericError> _lastErrors = new List<GenericError>();
        /// <summary>
        /// Maps label names to byte addresses. Case-insensitive, so "Loop" and "LOOP" are one label
        /// and defining both is reported as a redefinition. Label arguments are handed a reference
        /// to this dictionary rather than a resolved address.
        /// </summary>
        private Dictionary<string, Int32> _labelDictionary = new Dictionary<string, Int32>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Version.Unrestricted turns off the compatibility checks in both workers; any other value
        /// makes operations whose MinimumCompatibleVersion exceeds it produce an error entry that
        /// does not stop the run.
        /// </summary>
        private Version _version = Version.Unrestricted;
        /// <summary>
        /// When true, GetString labels every operation, inventing a 0x-prefixed hex address for
        /// those with no defined label.
        /// </summary>
        private Boolean _alwaysShowLabels = true;
        private Object _lockingObject = new Object();

        #region Constructors
        /// <summary>
        /// Starts with a single operation cloned from table entry 0, the same entry the workers
        /// append when the last operation's opcode is not 0x00.
        /// </summary>
        public Program()
        {
            _operations.Add(Operation.OperationsTable[0].Clone(_version));
        }

        /// <summary>
        /// Same as the default constructor, but the version is set first so the initial entry is
        /// cloned for it.
        /// </summary>
        public Program(Version version)
        {
            _version = version;
            _operations.Add(Operation.OperationsTable[0].Clone(_version));
        }

        /// <summary>
        /// Splits on '\n' only; a trailing '\r' from Windows line endings stays in each line until
        /// the Trim calls on label and instruction text remove it. Compile errors are not thrown;
        /// they are available through Errors.
        /// </summary>
        public Program(String code)
        {
            if (code == null)
                throw new ArgumentNullException("code");
            CompileInternal(code.Split(new String[] { "\n" }, StringSplitOptions.None));
        }

        public Program(String code, Version version)
        {
            if (code == null)
                throw new ArgumentNullException("code");
            _version = version;
            CompileInternal(code.Split(new String[] { "\n" }, StringSplitOptions.None));
        }

        /// <summary>
        /// Each element is one source line; error line numbers count from 1 over this array, blank
        /// elements included.
        /// </summary>
        public Program(String[] lines)
        {
            if (lines == null)
                throw new ArgumentNullException("lines");
            CompileInternal(lines);
        }

        public Program(String[] lines, Version version)
        {
            if (lines == null)
                throw new ArgumentNullException("lines");
            _version = version;
            CompileInternal(lines);
        }

        /// <summary>
        /// Decodes a byte image; decoding errors are not thrown but stored for the Errors property.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters")]
        public Program(Byte[] bytes)
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes");
            DecompileInternal(bytes);
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters")]
        public Program(Byte[] bytes, Version version)
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes");
            _version = version;
            DecompileInternal(bytes);
        }

        /// <summary>
        /// Reads byteCount bytes from the stream's current position and decodes them as one image.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters")]
        public Program(Stream stream, Int32 byteCount)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            if (!stream.CanRead)
                throw new ArgumentException("Can not read from stream.", "stream");
            if (byteCount <= 0)
                throw new ArgumentOutOfRangeException("byteCount", "byteCount must be greater than zero.");
            Byte[] bytes = new Byte[byteCount];
            Int32 offset = 0, count;
            // The loop stops when the buffer is full or Read returns 0; any unfilled tail keeps
            // the array's default zero bytes, which are then decoded like any other byte.
            while (offset < byteCount && (count = stream.Read(bytes, offset, byteCount - offset)) > 0)
                offset += count;
            DecompileInternal(bytes);
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters")]
        public Program(Stream stream, Int32 byteCount, Version version)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            if (!stream.CanRead)
                throw new ArgumentException("Can not read from stream.", "stream");
            if (byteCount <= 0)
                throw new ArgumentOutOfRangeException("byteCount", "byteCount must be greater than zero.");
            _version = version;
            Byte[] bytes = new Byte[byteCount];
            Int32 offset = 0, count;
            while (offset < byteCount && (count = stream.Read(bytes, offset, byteCount - offset)) > 0)
                offset += count;
            DecompileInternal(bytes);
        }
        #endregion Constructors

        #region Properties
        public Boolean AlwaysShowLabels
        {
            get
            {
                return _alwaysShowLabels;
            }
            set
            {
                lock (_lockingObject)
                {
                    _alwaysShowLabels = value;
                }
            }
        }

        /// <summary>
        /// Integer mean of the operations' ConfidenceFactor values, truncated toward zero: 100, 100
        /// and 99 sum to 299, and 299 / 3 gives 99.
        /// </summary>
        public Int32 ConfidenceFactor
        {
            get
            {
                // Avoids dividing by zero when the list is empty.
                lock (_lockingObject)
                    if (_operations.Count == 0)
                        return 0;
                    else
                    {
                        Int32 sum = 0;
                        foreach (Operation operation in _operations)
                            sum += operation.ConfidenceFactor;
                        return sum / _operations.Count;
                    }
            }
        }

        /// <summary>
        /// ReadOnlyCollection wraps _lastErrors rather than copying it, so a view taken earlier
        /// shows the errors of whatever run happened last.
        /// </summary>
        public ReadOnlyCollection<GenericError> Errors
        {
            get
            {
                lock (_lockingObject)
                    return new ReadOnlyCollection<GenericError>(_lastErrors);
            }
        }

        /// <summary>
        /// Callers cannot add or remove through this view, but the Operation objects in it are the
        /// ones this instance holds.
        /// </summary>
        public ReadOnlyCollection<Operation> Operations
        {
            get
            {
                lock (_lockingObject)
                    return new ReadOnlyCollection<Operation>(_operations);
            }
        }

        public Version Version
        {
            get
            {
                return _version;
            }
            set
            {
                lock (_lockingObject)
                    _version = value;
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Replaces the current program with the compiled text and returns this run's errors; after
        /// any fatal error the program is reduced to the single default operation.
        /// </summary>
        public ReadOnlyCollection<CompileError> Compile(String code)
        {
            if (code == null)
                throw new ArgumentNullException("code");
            lock (_lockingObject)
                return CompileInternal(code.Split(new String[] { "\n" }, StringSplitOptions.None));
        }

        public ReadOnlyCollection<CompileError> Compile(String[] lines)
        {
            if (lines == null)
                throw new ArgumentNullException("lines");
            lock (_lockingObject)
                return CompileInternal(lines);
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters")]
        public ReadOnlyCollection<DecompileError> Decompile(Byte[] bytes)
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes");
            lock (_lockingObject)
                return DecompileInternal(bytes);
        }

        /// <summary>
        /// The stream is read before the lock is taken, so only the decoding is serialized.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters")]
        public ReadOnlyCollection<DecompileError> Decompile(Stream stream, Int32 byteCount)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            if (!stream.CanRead)
                throw new ArgumentException("Can not read from stream.", "stream");
            if (byteCount <= 0)
                throw new ArgumentOutOfRangeException("byteCount", "byteCount must be greater than zero.");
            Byte[] bytes = new Byte[byteCount];
            Int32 offset = 0, count;
            while (offset < byteCount && (count = stream.Read(bytes, offset, byteCount - offset)) > 0)
                offset += count;
            lock (_lockingObject)
                return DecompileInternal(bytes);
        }

        /// <summary>
        /// Sum of each operation's GetByteCount; the same per-operation sizes place labels in
        /// CompileInternal and addresses in GetString.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public Int32 GetByteCount()
        {
            lock (_lockingObject)
            {
                Int32 byteCount = 0;

                foreach (Operation operation in _operations)
                    byteCount += operation.GetByteCount();

                return byteCount;
            }
        }

        /// <summary>
        /// Concatenates each operation's bytes in list order with nothing added between them.
        /// </summary>
        public Byte[] GetBytes()
        {
            lock (_lockingObject)
            {
                List<Byte> bytes = new List<Byte>();

                foreach (Operation operation in _operations)
                    bytes.AddRange(operation.GetBytes());

                return bytes.ToArray();
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public String GetString()
        {
            // Builds a listing with a label column in front of each operation's text; the column
            // width comes from the longest label name.
            lock (_lockingObject)
            {
                // Width is the longest trimmed label plus two for the colon and a space, never
                // below 8: labels "start" and "loop_end" give 8 + 2 = 10, and no labels give 8.
                Int32 labelWidth = 0;

                foreach (String label in _labelDictionary.Keys)
                {
                    Int32 length = label.Trim().Length;

                    if (length > labelWidth)
                        labelWidth = length;
                }

                if (labelWidth > 0)
                    labelWidth += 2;
                if (labelWidth < 8)
                    labelWidth = 8;

                StringBuilder sb = new StringBuilder();
                // Running byte address of the current operation, advanced by its size after it is
                // printed, so it matches the addresses CompileInternal stored.
                Int32 address = 0;

                foreach (Operation operation in _operations)
                {
                    List<String> labels = new List<String>();

                    // Scans the whole dictionary for each operation because several names can
                    // share one address.
                    foreach (String label in _labelDictionary.Keys)
                    {
                        if (_labelDictionary[label] == address)
                            labels.Add(label);
                    }

                    // Without a real label, AlwaysShowLabels supplies the address as four hex
                    // digits; address 26 becomes "0x001A", whose 7 characters with the colon fit
                    // the minimum width of 8.
                    if (_alwaysShowLabels && labels.Count == 0)
                        labels.Add("0x" + address.ToString("X4", CultureInfo.InvariantCulture));

                    // Sorting gives an order that does not depend on dictionary enumeration.
                    labels.Sort(StringComparer.OrdinalIgnoreCase);

                    // No label: pad with spaces so the operation text still starts at the label
                    // column.
                    if (labels.Count == 0)
                        sb.Append(new String(' ', labelWidth));
                    else
                        for (Int32 n = 0; n < labels.Count; n++)
                        {
                            sb.Append(labels[n]);
                            sb.Append(':');

                            // All but the last label sit on their own lines; the last is padded
                            // from its length plus the colon up to the width, e.g. "loop" at width
                            // 10 takes 5 characters and gets 5 spaces.
                            if (n < labels.Count - 1)
                                sb.AppendLine();
                            else
                                for (Int32 m = labels[n].Length + 1; m < labelWidth; m++)
                                    sb.Append(' ');
                        }

                    // Each operation renders its own text; this method only adds the label column
                    // and line breaks.
                    sb.AppendLine(operation.ToString());

                    address += operation.GetByteCount();
                }

                return sb.ToString();
            }
        }

        public override String ToString()
        {
            return GetString();
        }

        /// <summary>
        /// Two-pass compiler. The first pass handles lines in order and stops at the first fatal
        /// error; the second pass, run only after a clean first pass, checks label arguments
        /// against labels from the whole text, which is what allows a jump to a label defined
        /// further down. Fatal errors pass true as the first CompileError argument, the two
        /// warnings pass false and never stop compilation.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Method treats unhandled exceptions as a returned CompileError object.")]
        private ReadOnlyCollection<CompileError> CompileInternal(String[] lines)
        {
            List<CompileError> errors = new List<CompileError>();

            // The previous program and labels are dropped up front, so no part of them survives a
            // failed compile.
            _labelDictionary.Clear();
            _operations.Clear();

            // Parallel lists holding, in order of appearance, the line number and text of each
            // label argument; the second pass meets label arguments in the same order and indexes
            // these with its counter.
            List<Int32> labelArgumentLineNumbers = new List<Int32>();
            List<String> labelArgumentLineStrings = new List<String>();

            Boolean hasEncounteredUnrecoverableError = false;
            // Byte address where the next accepted operation will start; a label takes this value
            // when defined.
            Int32 currentByteCount = 0;
            // Incremented before the empty-line check, so reported numbers match 1-based positions
            // in the input.
            Int32 lineNumber = 0;
            // Declared outside the loop so the outer catch can report the line being processed.
            String line = String.Empty;

            try
            {
                foreach (String candidateLine in lines)
                {
                    if (hasEncounteredUnrecoverableError)
                        break;

                    lineNumber++;

                    if (String.IsNullOrEmpty(candidateLine))
                        continue;

                    // Tabs become eight spaces, so later whitespace splitting and the stored line
                    // text see only spaces.
                    line = candidateLine.Replace("\t", "        ");
                    List<String> stringLiteralSubstrings = null;
                    // Comment, label and argument scanning below works on the text returned here;
                    // the extracted pieces are put back with ReinsertLiteralSubstrings only in the
                    // label, the operation name and each argument value.
                    String lineWithoutStringLiterals = StringHelper.ExtractLiteralSubstrings(line, out stringLiteralSubstrings);
                    // ';' starts a comment; because the search runs after extraction, a ';' inside
                    // an extracted substring is not seen here.
                    Int32 commentBeginIndex = lineWithoutStringLiterals.IndexOf(';');

                    if (commentBeginIndex >= 0)
                        lineWithoutStringLiterals = lineWithoutStringLiterals.Substring(0, commentBeginIndex).Trim();

                    if (String.IsNullOrEmpty(lineWithoutStringLiterals))
                        continue;

                    String labelString = String.Empty;
                    String instructionString;
                    // The first ':' ends a label.
                    Int32 labelEndIndex = lineWithoutStringLiterals.IndexOf(':');

                    if (labelEndIndex >= 0)
                    {
                        labelString = StringHelper.ReinsertLiteralSubstrings(lineWithoutStringLiterals.Substring(0, labelEndIndex).Trim(), stringLiteralSubstrings);

                        // Text before ':' that contains whitespace is not a label; the whole line,
                        // colon included, becomes the instruction.
                        if (StringHelper.ContainsWhitespace(labelString))
                        {
                            labelString = String.Empty;
                            instructionString = lineWithoutStringLiterals.Trim();
                        }
                        else
                        {
                            if (StringHelper.IsValidLabelName(labelString))
                            {
                                // Redefining a label, even with different letter case, is fatal;
                                // an invalid name is fatal too.
                                if (_labelDictionary.ContainsKey(labelString))
                                {
                                    hasEncounteredUnrecoverableError = true;
                                    errors.Add(new CompileError(true, lineNumber, line, "Attempt to redefine label \"" + labelString + "\" at line " + lineNumber.ToString("########0", CultureInfo.InvariantCulture) + "."));
                                }
                                else
                                    _labelDictionary.Add(labelString, currentByteCount);
                            }
                            else
                            {
                                hasEncounteredUnrecoverableError = true;
                                errors.Add(new CompileError(true, lineNumber, line, "Label name \"" + labelString + "\" invalid at line " + lineNumber.ToString("########0", CultureInfo.InvariantCulture) + "."));
                            }

                            // The instruction is whatever follows the colon; a line holding only
                            // "start:" has an empty instruction and is skipped below, leaving
                            // "start" at the address of the next accepted operation.
                            instructionString = lineWithoutStringLiterals.Substring(labelEndIndex + 1).Trim();
                        }
                    }
                    else
                        instructionString = lineWithoutStringLiterals.Trim();

                    if (String.IsNullOrEmpty(instructionString))
                        continue;

                    // The first whitespace-separated token is the operation name; the rest are its
                    // arguments.
                    String[] instructionParts = Regex.Split(instructionString, @"\s+", RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.Singleline);
                    String operationName = StringHelper.ReinsertLiteralSubstrings(instructionParts[0], stringLiteralSubstrings);
                    Operation operationTemplate = null;

                    // Table entries are tried in order and the first with a matching name wins;
                    // the comparison ignores case.
                    for (Int32 n = 0; n < Operation.OperationsTable.Length; n++)
                    {
                        Operation candidateOperationTemplate = Operation.OperationsTable[n];

                        foreach (String candidateName in candidateOperationTemplate.Names)
                            if (operationName.Equals(candidateName, StringComparison.OrdinalIgnoreCase))
                            {
                                // Arguments are parsed into the object returned by Clone, and that
                                // object is what gets stored.
                                operationTemplate = candidateOperationTemplate.Clone(_version);
                                break;
                            }

                        if (operationTemplate != null)
                            break;
                    }

                    if (operationTemplate == null)
                    {
                        hasEncounteredUnrecoverableError = true;
                        errors.Add(new CompileError(true, lineNumber, line, "Unknown operation \"" + operationName + "\" encountered at line " + lineNumber.ToString("########0", CultureInfo.InvariantCulture) + "."));
                    }
                    else
                    {
                        // A version mismatch is only a warning; the line still compiles.
                        if (operationTemplate.MinimumCompatibleVersion > Version && Version != Version.Unrestricted)
                            errors.Add(new CompileError(false, lineNumber, line, "Operation \"" + operationName + "\" not supported at specified SGS compatibility version. Attempt to load program in this version of SGS will cause a runtime error."));

                        String argumentString = String.Empty;

                        if (instructionParts.Length > 1)
                        {
                            StringBuilder sb = new StringBuilder();
                            Stack<Char> grouperStack = new Stack<Char>();

                            // Tokens are rejoined with single spaces and spaces beside '=' are
                            // removed, so "a = 5" becomes the one token "a=5".
                            String text = String.Join(" ", instructionParts, 1, instructionParts.Length - 1).Replace(" =", "=").Replace("= ", "=");

                            // Tracks (, [ and { nesting; whitespace inside any group becomes ';',
                            // which cannot otherwise occur because the text was already cut at its
                            // first ';'. This keeps a grouped value as one token when arguments
                            // are split on whitespace.
                            for (Int32 n = 0; n < text.Length; n++)
                            {
                                Char c = text[n];

                                switch (c)
                                {
                                    case '(':
                                    case '[':
                                    case '{':
                                        grouperStack.Push(c);
                                        break;

                                    case ')':
                                        // A closer with an empty stack, or with another kind of
                                        // opener on top, is fatal; the scan stops at the first
                                        // such error.
                                        if (grouperStack.Count == 0)
                                        {
                                            hasEncounteredUnrecoverableError = true;
                                            errors.Add(new CompileError(true, lineNumber, line, "Unmatched ')' encountered at line " + lineNumber.ToString("########0", CultureInfo.InvariantCulture) + "."));
                                        }
                                        else if (grouperStack.Pop() != '(')
                                        {
                                            hasEncounteredUnrecoverableError = true;
                                            errors.Add(new CompileError(true, lineNumber, line, "Unmatched '(' encountered at line " + lineNumber.ToString("########0", CultureInfo.InvariantCulture) + "."));
                                        }
                                        break;

                                    case ']':
                                        if (grouperStack.Count == 0)
                                        {
                                            hasEncounteredUnrecoverableError = true;
                                            errors.Add(new CompileError(true, lineNumber, line, "Unmatched ']' encountered at line " + lineNumber.ToString("########0", CultureInfo.InvariantCulture) + "."));
                                        }
                                        else if (grouperStack.Pop() != '[')
                                        {
                                            hasEncounteredUnrecoverableError = true;
                                            errors.Add(new CompileError(true, lineNumber, line, "Unmatched '[' encountered at line " + lineNumber.ToString("########0", CultureInfo.InvariantCulture) + "."));
                                        }
                                        break;

                                    case '}':
                                        if (grouperStack.Count == 0)
                                        {
                                            hasEncounteredUnrecoverableError = true;
                                            errors.Add(new CompileError(true, lineNumber, line, "Unmatched '}' encountered at line " + lineNumber.ToString("########0", CultureInfo.InvariantCulture) + "."));
                                        }
                                        else if (grouperStack.Pop() != '{')
                                        {
                                            hasEncounteredUnrecoverableError = true;
                                            errors.Add(new CompileError(true, lineNumber, line, "Unmatched '{' encountered at line " + lineNumber.ToString("########0", CultureInfo.InvariantCulture) + "."));
                                        }
                                        break;
                                }

                                if (hasEncounteredUnrecoverableError)
                                    break;

                                if (grouperStack.Count > 0 && Char.IsWhiteSpace(c))
                                    sb.Append(';');
                                else
                                    sb.Append(c);
                            }

                            if (!hasEncounteredUnrecoverableError)
                            {
                                // Anything left on the stack is an unclosed opener; the most
                                // recently opened one is named in the error.
                                if (grouperStack.Count > 0)
                                {
                                    hasEncounteredUnrecoverableError = true;
                                    errors.Add(new CompileError(true, lineNumber, line, "Unmatched '" + grouperStack.Pop().ToString() + "' encountered at line " + lineNumber.ToString("########0", CultureInfo.InvariantCulture) + "."));
                                }
                                else
                                {
                                    // The three replacements drop ';' markers next to group edges
                                    // and turn the rest, with any adjacent comma, into single
                                    // commas. "( 1 2 )" scans to "(;1;2;)", then becomes "(1;2;)",
                                    // "(1;2)" and "(1,2)"; "[1 2, 3]" scans to "[1;2,;3]" and only
                                    // the third replacement applies, giving "[1,2,3]".
                                    argumentString = sb.ToString();
                                    argumentString = Regex.Replace(argumentString, @"[\(\[\{][;]+", "(", RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.Singleline);
                                    argumentString = Regex.Replace(argumentString, @"[;]+[\)\]\}]", ")", RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.Singleline);
                                    argumentString = Regex.Replace(argumentString, @"([,]?[;]+|[;]+[,]?)", ",", RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.Singleline);
                                }
                            }
                        }

                        if (!hasEncounteredUnrecoverableError)
                        {
                            String[] argumentStringParts = new String[0];

                            // An empty argument string gives zero parts, so an operation without
                            // arguments passes the count check.
                            if (!String.IsNullOrEmpty(argumentString))
                                argumentStringParts = Regex.Split(argumentString, @"\s+", RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.Singleline);

                            // The number of parts must equal the operation's argument count
                            // exactly; too few reports one error per absent argument, e.g. two
                            // parts for four arguments reports arguments 2 and 3.
                            if (argumentStringParts.Length > operationTemplate.Arguments.Length)
                            {
                                hasEncounteredUnrecoverableError = true;
                                errors.Add(new CompileError(true, lineNumber, line, operationTemplate.Arguments.Length.ToString("########0", CultureInfo.InvariantCulture) + " arguments expected but " + argumentStringParts.Length.ToString("########0", CultureInfo.InvariantCulture) + " arguments encountered at line " + lineNumber.ToString("########0", CultureInfo.InvariantCulture) + "."));
                            }
                            else if (argumentStringParts.Length < operationTemplate.Arguments.Length)
                            {
                                hasEncounteredUnrecoverableError = true;

                                for (Int32 n = argumentStringParts.Length; n < operationTemplate.Arguments.Length; n++)
                                    errors.Add(new CompileError(true, lineNumber, line, "Argument " + n.ToString("########0", CultureInfo.InvariantCulture) + " (" + operationTemplate.Arguments[n].Name + ") not specified at line " + lineNumber.ToString("########0", CultureInfo.InvariantCulture) + "."));
                            }
                            else
                            {
                                for (Int32 n = 0; n < argumentStringParts.Length; n++)
                                {
                                    String argumentStringPart = argumentStringParts[n];

                                    // Each part is either a value or name=value; more than one '='
                                    // cannot be parsed.
                                    String[] splitArgumentStringPart = argumentStringPart.Split(new Char[] { '=' });

                                    if (splitArgumentStringPart.Length > 2)
                                    {
                                        hasEncounteredUnrecoverableError = true;
                                        errors.Add(new CompileError(true, lineNumber, line, "Argument " + n.ToString("########0", CultureInfo.InvariantCulture) + " (" + operationTemplate.Arguments[n].Name + ") can not be parsed at line " + lineNumber.ToString("########0", CultureInfo.InvariantCulture) + "."));
                                        break;
                                    }

                                    String assignedArgumentName = String.Empty;
                                    String candidateArgumentValue = String.Empty;

                                    if (splitArgumentStringPart.Length == 1)
                                        candidateArgumentValue = StringHelper.ReinsertLiteralSubstrings(splitArgumentStringPart[0], stringLiteralSubstrings);
                                    else
                                    {
                                        // The name before '=' is only required to be non-empty;
                                        // the value is still applied to argument n by position.
                                        assignedArgumentName = StringHelper.ReinsertLiteralSubstrings(splitArgumentStringPart[0], stringLiteralSubstrings);

                                        if (String.IsNullOrEmpty(assignedArgumentName))
                                        {
                                            hasEncounteredUnrecoverableError = true;
                                            errors.Add(new CompileError(true, lineNumber, line, "Argument " + n.ToString("########0", CultureInfo.InvariantCulture) + " (" + operationTemplate.Arguments[n].Name + ") can not be parsed at line " + lineNumber.ToString("########0", CultureInfo.InvariantCulture) + "."));
                                            break;
                                        }

                                        candidateArgumentValue = StringHelper.ReinsertLiteralSubstrings(splitArgumentStringPart[1], stringLiteralSubstrings);
                                    }

                                    // "name=" with nothing after the '=' counts as an unspecified
                                    // argument.
                                    if (String.IsNullOrEmpty(candidateArgumentValue))
                                    {
                                        hasEncounteredUnrecoverableError = true;
                                        errors.Add(new CompileError(true, lineNumber, line, "Argument " + n.ToString("########0", CultureInfo.InvariantCulture) + " (" + operationTemplate.Arguments[n].Name + ") not specified at line " + lineNumber.ToString("########0", CultureInfo.InvariantCulture) + "."));
                                        break;
                                    }

                                    // On a failed parse, a numeric argument whose attempted value
                                    // lies outside its range gets a range message; every other
                                    // failure gets the generic one.
                                    if (!operationTemplate.Arguments[n].TryParse(candidateArgumentValue))
                                    {
                                        hasEncounteredUnrecoverableError = true;
                                        Boolean hasReportedOutOfRangeError = false;
                                        NumericArgument numericArgument = operationTemplate.Arguments[n] as NumericArgument;

                                        if (numericArgument != null && numericArgument.WasTried && (numericArgument.TriedValue < numericArgument.MinValue || numericArgument.TriedValue > numericArgument.MaxValue))
                                        {
                                            hasReportedOutOfRangeError = true;
                                            errors.Add(new CompileError(true, lineNumber, line, "Argument " + n.ToString("########0", CultureInfo.InvariantCulture) + " (" + operationTemplate.Arguments[n].Name + ") value (" + numericArgument.TriedValueString + ") is outside the acceptable range of " + numericArgument.MinValueString + " to " + numericArgument.MaxValueString + " at line " + lineNumber.ToString("########0", CultureInfo.InvariantCulture) + "."));
                                        }

                                        if (!hasReportedOutOfRangeError)
                                            errors.Add(new CompileError(true, lineNumber, line, "Argument " + n.ToString("########0", CultureInfo.InvariantCulture) + " (" + operationTemplate.Arguments[n].Name + ") can not be parsed at line " + lineNumber.ToString("########0", CultureInfo.InvariantCulture) + "."));

                                        break;
                                    }

                                    // Label arguments get the shared dictionary and are not
                                    // resolved here, since the label may be defined further down;
                                    // their line is recorded for the second pass.
                                    LabelArgument labelArgument = operationTemplate.Arguments[n] as LabelArgument;

                                    if (labelArgument != null)
                                    {
                                        labelArgument.LabelDictionary = _labelDictionary;
                                        labelArgumentLineNumbers.Add(lineNumber);
                                        labelArgumentLineStrings.Add(line);
                                    }
                                    else
                                    {
                                        // An array argument tied to a count argument must hold
                                        // exactly that many elements; the check reads the count
                                        // argument's Value as parsed so far in this loop, so it
                                        // relies on that argument having a lower index.
                                        ArrayArgument arrayArgument = operationTemplate.Arguments[n] as ArrayArgument;

                                        if (arrayArgument != null && arrayArgument.ElementCountArgumentIndex >= 0)
                                            if (arrayArgument.ElementCount != (Int32)operationTemplate.Arguments[arrayArgument.ElementCountArgumentIndex].Value)
                                            {
                                                hasEncounteredUnrecoverableError = true;
                                                errors.Add(new CompileError(true, lineNumber, line, "Argument " + n.ToString("########0", CultureInfo.InvariantCulture) + " (" + arrayArgument.Name + ") does not contain the correct number of elements (" + ((Int32)operationTemplate.Arguments[arrayArgument.ElementCountArgumentIndex].Value).ToString("########0", CultureInfo.InvariantCulture) + ") as specified by argument " + arrayArgument.ElementCountArgumentIndex.ToString("########0", CultureInfo.InvariantCulture) + " (" + operationTemplate.Arguments[arrayArgument.ElementCountArgumentIndex].Name + ") at line " + lineNumber.ToString("########0", CultureInfo.InvariantCulture) + "."));
                                                break;
                                            }
                                    }
                                }
                            }
                        }

                        // Only a fully parsed line is stored and advances the address; a failed
                        // line also ends the loop at its next iteration.
                        if (!hasEncounteredUnrecoverableError)
                        {
                            _operations.Add(operationTemplate);
                            currentByteCount += operationTemplate.GetByteCount();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception becomes a fatal error carrying the current line instead of
                // reaching the caller.
                hasEncounteredUnrecoverableError = true;
                errors.Add(new CompileError(true, lineNumber, line, "Unhandled exception encountered at line " + lineNumber.ToString("########0", CultureInfo.InvariantCulture) + ". Compile terminated.", exception));
            }

            // Checks that each label argument's text names a dictionary entry; n advances once per
            // label argument so it lines up with the lists filled in the first pass, and the first
            // undefined label ends the check.
            if (!hasEncounteredUnrecoverableError)
            {
                Int32 n = 0;

                foreach (Operation operation in _operations)
                {
                    foreach (Argument argument in operation.Arguments)
                    {
                        LabelArgument labelArgument = argument as LabelArgument;

                        if (labelArgument != null)
                        {
                            String labelArgumentValueString = labelArgument.ValueString;
                            Int32 address;

                            if (!_labelDictionary.TryGetValue(labelArgumentValueString, out address))
                            {
                                hasEncounteredUnrecoverableError = true;
                                errors.Add(new CompileError(true, labelArgumentLineNumbers[n], labelArgumentLineStrings[n], "Undefined label \"" + labelArgumentValueString + "\" at line " + labelArgumentLineNumbers[n].ToString("########0", CultureInfo.InvariantCulture) + "."));
                                break;
                            }

                            n++;
                        }
                    }

                    if (hasEncounteredUnrecoverableError)
                        break;
                }
            }

            // Guarantees a final opcode 0x00 operation: an empty program gets table entry 0 with a
            // size of 1, and a program ending in another opcode gets it appended, counted as one
            // more byte.
            if (_operations.Count == 0)
            {
                _operations.Add(Operation.OperationsTable[0].Clone(_version));
                currentByteCount = 1;
            }
            else if (_operations[_operations.Count - 1].Opcode != 0x00)
            {
                _operations.Add(Operation.OperationsTable[0].Clone(_version));
                currentByteCount++;
            }

            // The size warning includes that appended byte and is tied to the last line number:
            // 65535 bytes of code plus it makes 65536 and passes, 65536 plus it makes 65537 and
            // warns.
            if (currentByteCount > 65536 && !hasEncounteredUnrecoverableError)
                errors.Add(new CompileError(false, lines.Length, String.Empty, "Compiled program larger than 65536 bytes. Attempt to load in SGS will cause an overflow error."));

            // After any fatal error the program is reset to the single default operation; warnings
            // alone keep the compiled program.
            if (hasEncounteredUnrecoverableError)
            {
                _operations.Clear();
                _operations.Add(Operation.OperationsTable[0].Clone(_version));
            }

            // Errors are copied into _lastErrors for the Errors property; the caller receives a
            // view of this method's own list.
            _lastErrors.Clear();

            foreach (CompileError error in errors)
                _lastErrors.Add(error);

            return new ReadOnlyCollection<CompileError>(errors);
        }

        /// <summary>
        /// Decodes a byte image one operation at a time. Unlike compiling, errors do not stop the
        /// run: bad arguments are reported and skipped and every decoded operation is kept, so the
        /// result can be partly valid. Only an exception outside the per-argument handlers ends
        /// decoding early.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Method treats unhandled exceptions as a returned DecompileError object.")]
        private ReadOnlyCollection<DecompileError> DecompileInternal(Byte[] bytes)
        {
            List<DecompileError> errors = new List<DecompileError>();

            _labelDictionary.Clear();
            _operations.Clear();

            // Oversized input is reported but still decoded in full.
            if (bytes.Length > 65536)
                errors.Add(new DecompileError(65536, "Program larger than 65536 bytes. Attempt to load in SGS will cause an overflow error."));

            Int32 index = 0;

            try
            {
                while (index < bytes.Length)
                {
                    // Each opcode byte indexes the table directly; an opcode past the end of the
                    // table throws and ends decoding through the outer catch.
                    Byte operationOpcode = bytes[index];
                    Operation operation = Operation.OperationsTable[operationOpcode].Clone(_version);

                    // A version mismatch is reported but the operation is still decoded.
                    if (operation.MinimumCompatibleVersion > _version && _version != Version.Unrestricted)
                        errors.Add(new DecompileError(index, "Invalid opcode 0x" + operationOpcode.ToString("X2", CultureInfo.InvariantCulture) + " at address 0x" + index.ToString("X4", CultureInfo.InvariantCulture) + "."));

                    index++;
                    // Start of the current argument's bytes, used as the address in argument error
                    // messages; it moves forward after each argument that reads cleanly.
                    Int32 errorReportingIndex = index;

                    foreach (Argument argument in operation.Arguments)
                        try
                        {
                            LabelArgument labelArgument = argument as LabelArgument;

                            // Label arguments get the dictionary before reading; an array argument
                            // takes its element count from the already-read Value of an earlier
                            // argument.
                            if (labelArgument != null)
                                labelArgument.LabelDictionary = _labelDictionary;
                            else
                            {
                                ArrayArgument arrayArgument = argument as ArrayArgument;

                                if (arrayArgument != null && arrayArgument.ElementCountArgumentIndex >= 0)
                                    arrayArgument.ElementCount = (Int32)operation.Arguments[arrayArgument.ElementCountArgumentIndex].Value;
                            }

                            // ReadFromBytes returns the number of bytes it consumed, which moves
                            // index to the next argument.
                            index += argument.ReadFromBytes(bytes, index);

                            if (labelArgument != null)
                            {
                                // A jump target at or past the end of the image is reported and
                                // not added as a label; otherwise the first name read for a target
                                // is kept and later duplicates are ignored.
                                if (labelArgument.LastAddressResolved >= bytes.Length)
                                    errors.Add(new DecompileError(errorReportingIndex, "Jump address 0x" + labelArgument.LastAddressResolved.ToString("X4", CultureInfo.InvariantCulture) + " out of range at address " + errorReportingIndex.ToString("X4", CultureInfo.InvariantCulture) + "."));
                                else if (!_labelDictionary.ContainsKey(labelArgument.ValueString))
                                    _labelDictionary.Add(labelArgument.ValueString, labelArgument.LastAddressResolved);
                            }

                            errorReportingIndex = index;
                        }
                        catch (ArgumentOutOfRangeException exception)
                        {
                            // ArgumentOutOfRangeException is caught before ArgumentException
                            // because it derives from it; a numeric argument adds its attempted
                            // value and allowed range to the message.
                            NumericArgument numericArgument = argument as NumericArgument;

                            if (numericArgument != null)
                                errors.Add(new DecompileError(errorReportingIndex, "Invalid value for argument " + argument.Name + " of operation " + operation.DefaultName + " at address 0x" + errorReportingIndex.ToString("X4", CultureInfo.InvariantCulture) + ". Value " + numericArgument.TriedValueString + " is outside the acceptable range of " + numericArgument.MinValueString + " to " + numericArgument.MaxValueString + ".", exception));
                            else
                                errors.Add(new DecompileError(errorReportingIndex, "Invalid value for argument " + argument.Name + " of operation " + operation.DefaultName + " at address 0x" + errorReportingIndex.ToString("X4", CultureInfo.InvariantCulture) + ".", exception));

                            // Skipping the argument's nominal size keeps decoding aligned with the
                            // next argument even though this value was rejected.
                            index += argument.GetByteCount();
                        }
                        catch (ArgumentException exception)
                        {
                            errors.Add(new DecompileError(errorReportingIndex, "Invalid value for argument " + argument.Name + " of operation " + operation.DefaultName + " at address 0x" + errorReportingIndex.ToString("X4", CultureInfo.InvariantCulture) + ".", exception));
                            index += argument.GetByteCount();
                        }

                    // The operation is kept even when some of its arguments failed.
                    _operations.Add(operation);
                }
            }
            catch (Exception exception)
            {
                // Errors gathered so far stay, and operations decoded before the failure are kept.
                errors.Add(new DecompileError(index, "Unhandled exception encountered at address 0x" + index.ToString("X4", CultureInfo.InvariantCulture) + ". Decompile terminated.", exception));
            }

            // Same trailing opcode 0x00 rule as compiling, but no size is tracked here.
            if (_operations.Count == 0)
                _operations.Add(Operation.OperationsTable[0].Clone(_version));
            else if (_operations[_operations.Count - 1].Opcode != 0x00)
                _operations.Add(Operation.OperationsTable[0].Clone(_version));

            // Refreshes the stored errors so Errors reflects this decode only.
            _lastErrors.Clear();

            foreach (DecompileError error in errors)
                _lastErrors.Add(error);

            return new ReadOnlyCollection<DecompileError>(errors);
        }
        #endregion Methods
    }
}
