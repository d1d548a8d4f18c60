/*
 * Describes the byte-coded script instructions as data: a static table holds one template
 * Operation for every byte value from 0x00 to 0xFF, each pairing an opcode with its accepted
 * mnemonics, a confidence factor, the earliest Version that accepts it and an ordered list of
 * typed argument descriptors. Clone turns a template into a copy for a given Version, building
 * fresh argument objects and resolving version-dependent upper limits. Encoding and text output
 * both walk the argument list in table order: GetBytes writes the opcode byte and then each
 * argument's bytes, GetByteCount adds up the same sizes, and GetString joins the default mnemonic
 * with each argument's text. The CODE_ANALYSIS symbol is defined here so that the SuppressMessage
 * attributes below are compiled in, since that attribute is conditional on it.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Runtime.Versioning;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Norvelio.SGS.WIN
{
    /// <summary>
    /// Sealed, with only a private constructor, so the only instances are the ones the static
    /// constructor builds and the copies Clone returns from them.
    /// </summary>
    public sealed class Operation
    {
        #region Static

        /// <summary>
        /// Indexed directly by opcode byte, so OperationsTable[b] is the descriptor for byte b. The
        /// static constructor fills every slot from 0x00 to 0xFF, so any byte value finds a
        /// non-null entry. The field is readonly but the array is not, so its slots can still be
        /// reassigned through this reference.
        /// </summary>
        internal static readonly Operation[] OperationsTable;

        /// <summary>
        /// Runs once, before the first use of the type. Each entry passes, in order: the opcode, a
        /// confidence factor (0 to 100 in this table), the minimum Version, the mnemonic names, and
        /// the arguments in encoding order. The first name in each list becomes DefaultName and is
        /// the spelling GetString emits. The other names are alternatives.
        /// </summary>
        static Operation()
        {
            #region OperationsTable

            // The table is built in a local and published to OperationsTable only at the end, so
            // the static field is never seen half filled.
            Operation[] operationsTable = new Operation[256];

            // Every entry keeps its first constructor argument equal to its slot index. GetBytes
            // writes Opcode, not the slot index, so a mismatch would make a template encode as a
            // different byte than the one it was looked up by. An empty Argument array gives a
            // one-byte instruction.
            operationsTable[0x00] = new Operation(0x00, 100, Version.SGS75, new String[] { "STOP" },
                new Argument[] { });

            // For ByteArgument and WordArgument the parameters are name, format, minimum and
            // maximum. The format strings follow .NET numeric format syntax: "##0" and "####0" are
            // decimal, and "X2" and "X4" are two- and four-digit hexadecimal. A minimum of 0x0001
            // instead of 0x0000, as in the WIDTH and HEIGHT of the next entry, excludes zero.
            operationsTable[0x01] = new Operation(0x01, 100, Version.SGS75, new String[] { "SET_VIEWPORT_POSITION", "SET_VIEWPORT_POS", "SETVIEWPORTPOSITION", "SETVIEWPORTPOS" },
                new Argument[] { new WordArgument("LEFT", "####0", 0x0000, 0xFFFF), new WordArgument("TOP", "####0", 0x0000, 0xFFFF) });

            operationsTable[0x02] = new Operation(0x02, 100, Version.SGS75, new String[] { "SET_VIEWPORT_SIZE", "SETVIEWPORTSIZE" },
                new Argument[] { new WordArgument("WIDTH", "####0", 0x0001, 0xFFFF), new WordArgument("HEIGHT", "####0", 0x0001, 0xFFFF) });

            // For StringArgument the two flags map to AllowEscapes and AllowShiftJIS, the order in
            // which Clone reads them back. File names here pass false for both. The displayed TEXT
            // arguments further down pass true for both.
            operationsTable[0x03] = new Operation(0x03, 100, Version.SGS75, new String[] { "LOAD_ANM", "LOADANM" },
                new Argument[] { new ByteArgument("IMAGE", "##0", 0x00, 0x07), new StringArgument("FILE", false, false) });

            operationsTable[0x04] = new Operation(0x04, 90, Version.SGS75, new String[] { "UNLOAD_ANM", "UNLOADANM" },
                new Argument[] { new ByteArgument("IMAGE", "##0", 0x00, 0x07) });

            operationsTable[0x05] = new Operation(0x05, 100, Version.SGS75, new String[] { "FADE_IN_VIEWPORT_GRAYSCALE", "FADE_IN_VIEWPORT", "FADE_IN_GRAYSCALE", "FADE_IN", "FADEINVIEWPORTGRAYSCALE", "FADEINVIEWPORT", "FADEINGRAYSCALE", "FADEIN" },
                new Argument[] { new ByteArgument("COLOR", "X2", 0x00, 0xff), new WordArgument("CYCLES", "####0", 0x0001, 0xFFFF) });

            operationsTable[0x06] = new Operation(0x06, 100, Version.SGS75, new String[] { "FADE_OUT_VIEWPORT_GRAYSCALE", "FADE_OUT_VIEWPORT", "FADE_OUT_GRAYSCALE", "FADE_OUT", "FADEOUTVIEWPORTGRAYSCALE", "FADEOUTVIEWPORT", "FADEOUTGRAYSCALE", "FADEOUT" },
                new Argument[] { new ByteArgument("COLOR", "X2", 0x00, 0xff), new WordArgument("CYCLES", "####0", 0x0001, 0xFFFF) });

            operationsTable[0x07] = new Operation(0x07, 100, Version.SGS75, new String[] { "SET_PALETTE_FROM_ANM", "SET_PAL_FROM_ANM", "SETPALETTEFROMANM", "SETPALFROMANM" },
                new Argument[] { new ByteArgument("IMAGE", "##0", 0x00, 0x07) });

            operationsTable[0x08] = new Operation(0x08, 20, Version.SGS75, new String[] { "ENABLE_UNKNOWN_DRAWING_STATE", "ENABLEUNKNOWNDRAWINGSTATE" },
                new Argument[] { });

            operationsTable[0x09] = new Operation(0x09, 20, Version.SGS75, new String[] { "DISABLE_UNKNOWN_DRAWING_STATE", "DISABLEUNKNOWNDRAWINGSTATE" },
                new Argument[] { });

            // Arguments are listed in encoding order, so this entry's bytes are the BUFFER byte,
            // two words, four bytes, and then the FRAMES array. FrameArrayArgument gets no count
            // index, unlike the other array arguments, which name the position of a count
            // argument.
            operationsTable[0x0A] = new Operation(0x0A, 80, Version.SGS75, new String[] { "SET_BUFFER_PROPERTIES", "SET_BUFFER_PROPS", "SETBUFFERPROPERTIES", "SETBUFFERPROPS" },
                new Argument[] { new ByteArgument("BUFFER", "##0", 0x00, 0x1F), new WordArgument("LEFT", "####0", 0x0000, 0xFFFF), new WordArgument("TOP", "####0", 0x0000, 0xFFFF), new ByteArgument("FLAGS1", "X2", 0x00, 0xff), new ByteArgument("FLAGS2", "X2", 0x00, 0xff), new ByteArgument("IMAGE", "##0", 0x00, 0x07), new ByteArgument("FLAGS4", "X2", 0x00, 0xff), new FrameArrayArgument("FRAMES") });

            operationsTable[0x0B] = new Operation(0x0B, 30, Version.SGS75, new String[] { "RESET_BUFFER_PROPERTY", "RESET_BUFFER_PROP", "RESETBUFFERPROPERTY", "RESETBUFFERPROP" },
                new Argument[] { new ByteArgument("BUFFER", "##0", 0x00, 0x1F) });

            operationsTable[0x0C] = new Operation(0x0C, 40, Version.SGS75, new String[] { "UPDATE_BUFFER_PROPERTY_0C", "UPDATE_BUFFER_PROP_0C", "UPDATEBUFFERPROPERTY0C", "UPDATEBUFFERPROP0C" },
                new Argument[] { new ByteArgument("BUFFER", "##0", 0x00, 0x1F) });

            operationsTable[0x0D] = new Operation(0x0D, 20, Version.SGS75, new String[] { "RESET_EACH_ANM_PROPERTY", "RESETEACHANMPROPERTY" },
                new Argument[] { });

            operationsTable[0x0E] = new Operation(0x0E, 100, Version.SGS75, new String[] { "WAIT_FOR_INPUT", "WAITFORINPUT" },
                new Argument[] { });

            operationsTable[0x0F] = new Operation(0x0F, 100, Version.SGS75, new String[] { "WAIT_FOR_INPUT", "WAITFORINPUT" },
                new Argument[] { });

            operationsTable[0x10] = new Operation(0x10, 60, Version.SGS75, new String[] { "CLEAR_SCROLL_PROPERTIES", "CLEAR_SCROLL_PROPS", "CLEARSCROLLPROPERTIES", "CLEARSCROLLPROPS" },
                new Argument[] { new ByteArgument("BUFFER", "##0", 0x00, 0x1F) });

            // Opcodes with no known meaning get confidence 0, Version.Unrestricted and no
            // arguments. Each one still encodes as its single opcode byte and prints as its
            // UNKNOWN_xx name.
            operationsTable[0x11] = new Operation(0x11, 0, Version.Unrestricted, new String[] { "UNKNOWN_11", "UNKNOWN11" },
                new Argument[] { });

            operationsTable[0x12] = new Operation(0x12, 60, Version.SGS75, new String[] { "SET_BASIC_SCROLL_PROPERTIES", "SET_BASIC_SCROLL_PROPS", "SETBASICSCROLLPROPERTIES", "SETBASCISCROLLPROPS" },
                new Argument[] { new ByteArgument("IMAGE", "##0", 0x00, 0x07), new ByteArgument("INDEX", "##0", 0x00, 0xff), new ByteArgument("BUFFER", "##0", 0x00, 0x1F), new WordArgument("WORD1", "####0", 0x0000, 0xFFFF), new WordArgument("WORD2", "####0", 0x0000, 0xFFFF) });

            operationsTable[0x13] = new Operation(0x13, 100, Version.SGS75, new String[] { "SLEEP" },
                new Argument[] { new WordArgument("HUNDREDTH_SECONDS", "####0", 0x0001, 0xFFFF), });

            operationsTable[0x14] = new Operation(0x14, 100, Version.SGS75, new String[] { "JUMP" },
                new Argument[] { new LabelArgument("TO") });

            operationsTable[0x15] = new Operation(0x15, 100, Version.SGS75, new String[] { "ON_INPUT_JUMP", "ONINPUTJUMP" },
                new Argument[] { new LabelArgument("TO") });

            operationsTable[0x16] = new Operation(0x16, 100, Version.SGS75, new String[] { "ON_RIGHT_CLICK_JUMP", "ONRIGHTCLICKJUMP" },
                new Argument[] { new LabelArgument("TO") });

            operationsTable[0x17] = new Operation(0x17, 100, Version.SGS75, new String[] { "SCROLL_VIEWPORT", "SCROLLVIEWPORT" },
                new Argument[] { new ByteArgument("BUFFER", "##0", 0x00, 0x1F), new WordArgument("START_X", "####0", 0x0000, 0xFFFF), new WordArgument("END_X", "####0", 0x0000, 0xFFFF), new WordArgument("VISIBLE_WIDTH", "####0", 0x0001, 0xFFFF), new WordArgument("START_Y", "####0", 0x0000, 0xFFFF), new WordArgument("END_Y", "####0", 0x0000, 0xFFFF), new WordArgument("VISIBLE_HEIGHT", "####0", 0x0001, 0xFFFF), new WordArgument("CYCLES", "####0", 0x0000, 0xFFFF) });

            operationsTable[0x18] = new Operation(0x18, 100, Version.SGS75, new String[] { "WAIT_FOR_SCROLL", "WAITFORSCROLL" },
                new Argument[] { new ByteArgument("BUFFER", "##0", 0x00, 0x1F) });

            // -27 is not a real maximum. GetActualArgumentMaxValue resolves it when the operation
            // is cloned: to 0x1C for SGS122 and later or for Unrestricted, and to 27 for earlier
            // versions. Every STREAM argument in the table uses this value.
            operationsTable[0x19] = new Operation(0x19, 100, Version.SGS75, new String[] { "PLAY_MIDI", "PLAYMIDI" },
                new Argument[] { new BooleanArgument("LOOP"), new ByteArgument("STREAM", "##0", 0x00, -27) });

            operationsTable[0x1A] = new Operation(0x1A, 100, Version.SGS75, new String[] { "STOP_MIDI", "STOPMIDI" },
                new Argument[] { });

            operationsTable[0x1B] = new Operation(0x1B, 100, Version.SGS75, new String[] { "LOAD_MIDI", "LOADMIDI" },
                new Argument[] { new ByteArgument("STREAM", "##0", 0x00, -27), new StringArgument("FILE", false, false) });

            operationsTable[0x1C] = new Operation(0x1C, 0, Version.Unrestricted, new String[] { "UNKNOWN_1C", "UNKNOWN1C" },
                new Argument[] { });

            operationsTable[0x1D] = new Operation(0x1D, 100, Version.SGS75, new String[] { "PLAY_PCM", "PLAYPCM" },
                new Argument[] { new ByteArgument("STREAM", "##0", 0x00, -27), new StringArgument("FILE", false, false) });

            operationsTable[0x1E] = new Operation(0x1E, 100, Version.SGS75, new String[] { "STOP_PCM", "STOPPCM" },
                new Argument[] { });

            operationsTable[0x1F] = new Operation(0x1F, 60, Version.SGS75, new String[] { "STOP_PCM_ON_NEXT_REFRESH", "STOPPCMONNEXTREFRESH" },
                new Argument[] { });

            operationsTable[0x20] = new Operation(0x20, 100, Version.SGS75, new String[] { "SET_TEXT_AREA", "SETTEXTAREA" },
                new Argument[] { new WordArgument("LEFT", "####0", 0x0000, 0xFFFF), new WordArgument("TOP", "####0", 0x0000, 0xFFFF), new ByteArgument("CHARS", "##0", 0x01, 0xFF), new ByteArgument("LINES", "##0", 0x01, 0xFF) });

            operationsTable[0x21] = new Operation(0x21, 100, Version.SGS75, new String[] { "DISPLAY_TEXT", "DISPLAYTEXT" },
                new Argument[] { new StringArgument("TEXT", true, true) });

            operationsTable[0x22] = new Operation(0x22, 100, Version.SGS75, new String[] { "SET_TEXT_INDENT", "SETTEXTINDENT" },
                new Argument[] { new ByteArgument("PIXELS", "##0", 0x00, 0xFF) });

            operationsTable[0x23] = new Operation(0x23, 100, Version.SGS75, new String[] { "SET_FONT_SIZE", "SETFONTSIZE" },
                new Argument[] { new ByteArgument("HEIGHT", "##0", 0x08, 0x80) });

            operationsTable[0x24] = new Operation(0x24, 100, Version.SGS75, new String[] { "SET_TEXT_TOKEN", "SETTEXTTOKEN" },
                new Argument[] { new ByteArgument("TOKEN", "####0", 0x00, 0x7F), new StringArgument("TEXT", true, true) });

            operationsTable[0x25] = new Operation(0x25, 100, Version.SGS75, new String[] { "GOSUB", "CALL" },
                new Argument[] { new LabelArgument("TO") });

            operationsTable[0x26] = new Operation(0x26, 100, Version.SGS75, new String[] { "RETURN" },
                new Argument[] { });

            operationsTable[0x27] = new Operation(0x27, 100, Version.SGS75, new String[] { "SET_FULL_SCREEN_MODE", "SETFULLSCREENMODE" },
                new Argument[] { new BooleanArgument("VALUE") });

            // The integer after the array name is a position in this same argument list: 2 points
            // at COLORS (EFFECT is 0, CYCLES 1, COLORS 2). Clone copies it as
            // ElementCountArgumentIndex, so inserting or reordering arguments before the array
            // must update this number.
            operationsTable[0x28] = new Operation(0x28, 100, Version.SGS75, new String[] { "MODIFY_PALETTE_WITH_EFFECT", "MODIFYPALETTEWITHEFFECT", "MODIFYPALWITHEFFECT" },
                new Argument[] { new ByteArgument("EFFECT", "##0", 0x01, 0x03), new WordArgument("CYCLES", "####0", 0x0000, 0xFFFF), new ByteArgument("COLORS", "##0", 0x01, 0xFF), new PaletteArrayArgument("PALETTE", 2) });

            operationsTable[0x29] = new Operation(0x29, 100, Version.SGS75, new String[] { "ENABLE_EXIT_MENU", "ENABLEEXITMENU" },
                new Argument[] { new LabelArgument("ON_SELECTION_JUMP_TO") });

            operationsTable[0x2A] = new Operation(0x2A, 100, Version.SGS75, new String[] { "DISABLE_EXIT_MENU", "DISABLEEXITMENU" },
                new Argument[] { });

            operationsTable[0x2B] = new Operation(0x2B, 100, Version.SGS75, new String[] { "ENABLE_LOAD_MENU", "ENABLELOADMENU" },
                new Argument[] { new LabelArgument("ON_SELECTION_JUMP_TO") });

            operationsTable[0x2C] = new Operation(0x2C, 100, Version.SGS75, new String[] { "DISABLE_LOAD_MENU", "DISABLELOADMENU" },
                new Argument[] { });

            operationsTable[0x2D] = new Operation(0x2D, 100, Version.SGS75, new String[] { "CLEAR_ON_JUMP_ADDRESSES", "CLEARONJUMPADDRESSES" },
                new Argument[] { });

            operationsTable[0x2E] = new Operation(0x2E, 100, Version.SGS75, new String[] { "JUMP_IF_REGISTER_EQUAL", "JUMPIFREGISTEREQUAL" },
                new Argument[] { new ByteArgument("REGISTER", "##0", 0x00, 0xFF), new WordArgument("VALUE", "####0", 0x0000, 0xFFFF), new LabelArgument("TO") });

            operationsTable[0x2F] = new Operation(0x2F, 100, Version.SGS75, new String[] { "JUMP_IF_REGISTER_NOT_EQUAL", "JUMP_IF_REGISTER_UNEQUAL", "JUMPIFREGISTERNOTEQUAL", "JUMPIFREGISTERUNEQUAL" },
                new Argument[] { new ByteArgument("REGISTER", "##0", 0x00, 0xFF), new WordArgument("VALUE", "####0", 0x0000, 0xFFFF), new LabelArgument("TO") });

            operationsTable[0x30] = new Operation(0x30, 100, Version.SGS75, new String[] { "JUMP_IF_REGISTER_LESS_THAN_OR_EQUAL", "JUMPIFREGISTERLESSTHANOREQUAL" },
                new Argument[] { new ByteArgument("REGISTER", "##0", 0x00, 0xFF), new WordArgument("VALUE", "####0", 0x0000, 0xFFFF), new LabelArgument("TO") });

            operationsTable[0x31] = new Operation(0x31, 100, Version.SGS75, new String[] { "JUMP_IF_REGISTER_GREATER_THAN_OR_EQUAL", "JUMPIFREGISTERGREATERTHANOREQUAL" },
                new Argument[] { new ByteArgument("REGISTER", "##0", 0x00, 0xFF), new WordArgument("VALUE", "####0", 0x0000, 0xFFFF), new LabelArgument("TO") });

            operationsTable[0x32] = new Operation(0x32, 100, Version.SGS75, new String[] { "READ" },
                new Argument[] { new ByteArgument("REGISTER", "##0", 0x00, 0xFF) });

            operationsTable[0x33] = new Operation(0x33, 100, Version.SGS75, new String[] { "JUMP_IF_LAST_READ_NOT_EQUAL", "JUMP_IF_LAST_READ_UNEQUAL", "JUMPIFLASTREADNOTEQUAL", "JUMPIFLASTREADUNEQUAL" },
                new Argument[] { new WordArgument("VALUE", "####0", 0x0000, 0xFFFF), new LabelArgument("TO") });

            operationsTable[0x34] = new Operation(0x34, 100, Version.SGS75, new String[] { "WRITE" },
                new Argument[] { new ByteArgument("REGISTER", "##0", 0x00, 0xFF), new WordArgument("VALUE", "####0", 0x0000, 0xFFFF) });

            operationsTable[0x35] = new Operation(0x35, 100, Version.SGS75, new String[] { "INCREMENT", "INC" },
                new Argument[] { new ByteArgument("REGISTER", "##0", 0x00, 0xFF) });

            operationsTable[0x36] = new Operation(0x36, 100, Version.SGS75, new String[] { "DECREMENT", "DEC" },
                new Argument[] { new ByteArgument("REGISTER", "##0", 0x00, 0xFF) });

            operationsTable[0x37] = new Operation(0x37, 100, Version.SGS75, new String[] { "ADD" },
                new Argument[] { new ByteArgument("REGISTER", "##0", 0x00, 0xFF), new WordArgument("VALUE", "####0", 0x0000, 0xFFFF) });

            operationsTable[0x38] = new Operation(0x38, 100, Version.SGS75, new String[] { "OR" },
                new Argument[] { new ByteArgument("REGISTER", "##0", 0x00, 0xFF), new WordArgument("VALUE", "####0", 0x0000, 0xFFFF) });

            operationsTable[0x39] = new Operation(0x39, 100, Version.SGS75, new String[] { "AND" },
                new Argument[] { new ByteArgument("REGISTER", "##0", 0x00, 0xFF), new WordArgument("VALUE", "####0", 0x0000, 0xFFFF) });

            operationsTable[0x3A] = new Operation(0x3A, 100, Version.SGS75, new String[] { "FADE_OUT_PALETTE", "FADE_OUT_PAL", "FADEOUTPALETTE", "FADEOUTPAL" },
                new Argument[] { new WordArgument("CYCLES", "####0", 0x0001, 0xFFFF) });

            operationsTable[0x3B] = new Operation(0x3B, 100, Version.SGS75, new String[] { "LOAD_STATE", "LOADSTATE" },
                new Argument[] { });

            operationsTable[0x3C] = new Operation(0x3C, 100, Version.SGS75, new String[] { "SAVE_STATE", "SAVESTATE" },
                new Argument[] { });

            operationsTable[0x3D] = new Operation(0x3D, 100, Version.SGS75, new String[] { "PAINT_BLACK_RECTANGLE", "PAINT_BLACK_RECT", "PAINTBLACKRECTANGLE", "PAINTBLACKRECT" },
                new Argument[] { new WordArgument("LEFT", "####0", 0x0000, 0xFFFF), new WordArgument("TOP", "####0", 0x0000, 0xFFFF), new WordArgument("WIDTH", "####0", 0x0001, 0xFFFF), new WordArgument("HEIGHT", "####0", 0x0001, 0xFFFF) });

            // Here 4 points at CHOICES (REGISTER 0, LEFT 1, TOP 2, CHARS 3, CHOICES 4), following
            // the same rule as the palette array above.
            operationsTable[0x3E] = new Operation(0x3E, 90, Version.SGS75, new String[] { "DISPLAY_HOT_ZONE_TEXT", "DISPLAYHOTZONETEXT" },
                new Argument[] { new ByteArgument("REGISTER", "##0", 0x00, 0xFF), new WordArgument("LEFT", "####0", 0x0000, 0xFFFF), new WordArgument("TOP", "####0", 0x0000, 0xFFFF), new ByteArgument("CHARS", "##0", 0x01, 0xFF), new ByteArgument("CHOICES", "##0", 0x01, 0xFF), new StringArrayArgument("TEXT", 4) });

            operationsTable[0x3F] = new Operation(0x3F, 100, Version.SGS90, new String[] { "SET_HOT_ZONE_SEPERATOR", "SETHOTZONESEPERATOR", }, 
                new Argument[] { new ByteArgument("TYPE", "##0", 0x00, 0x04) });

            operationsTable[0x40] = new Operation(0x40, 100, Version.SGS75, new String[] { "SET_SAVE_MENU_ENABLED", "SETSAVEMENUENABLED", }, 
                new Argument[] { new BooleanArgument("ENABLE") });

            operationsTable[0x41] = new Operation(0x41, 100, Version.SGS75, new String[] { "MODIFY_PALETTE", "MODIFYPALETTE", "MODIFYPAL" },
                new Argument[] { new ByteArgument("COLORS", "##0", 0x01, 0xFF), new PaletteArrayArgument("PALETTE", 0) });

            operationsTable[0x42] = new Operation(0x42, 100, Version.SGS75, new String[] { "WAIT_FOR_INPUT_OR_PCM", "WAITFORINPUTORPCM" },
                new Argument[] { });

            operationsTable[0x43] = new Operation(0x43, 20, Version.SGS75, new String[] { "SET_THREAD_SYNC_FREQUENCY", "SET_THREAD_SYNC_FREQ", "SETTHREADSYNCFREQUENCY", "SETTHREADSYNCFREQ" },
                new Argument[] { new WordArgument("CYCLES", "####0", 0x0001, 0xFFFF) });

            operationsTable[0x44] = new Operation(0x44, 50, Version.SGS75, new String[] { "WAIT_FOR_DPAD_INPUT", "WAITFORDPADINPUT" },
                new Argument[] { });

            operationsTable[0x45] = new Operation(0x45, 50, Version.SGS75, new String[] { "WRITE_DPAD_DIRECTION", "WRITE_DPAD_DIR", "WRITEDPADDIRECTION", "WRITEDPADDIR" },
                new Argument[] { new ByteArgument("REGISTER", "##0", 0x00, 0xFF) });

            operationsTable[0x46] = new Operation(0x46, 50, Version.SGS75, new String[] { "EVALUATE_DPAD_DIRECTION", "EVALUATE_DPAD_DIR", "EVALUATEDPADDIRECTION", "EVALUATEDPADDIR" },
                new Argument[] { });

            operationsTable[0x47] = new Operation(0x47, 20, Version.SGS75, new String[] { "RESET_SYSTEM_STATE", "RESETSYSTEMSTATE" },
                new Argument[] { new ByteArgument("BYTE", "X2", 0x00, 0xFF) });

            operationsTable[0x48] = new Operation(0x48, 100, Version.SGS75, new String[] { "JUMP_IF_LAST_READ_AND_VALUE_EQUALS_ZERO", "JUMPIFLASTREADANDVALUEEQUALSZERO" },
                new Argument[] { new WordArgument("VALUE", "####0", 0x0000, 0xFFFF), new LabelArgument("TO") });

            operationsTable[0x49] = new Operation(0x49, 20, Version.SGS75, new String[] { "WRITE_BUFFER_PROPERTY_VALUE", "WRITE_BUFFER_PROP_VALUE", "WRITEBUFFERPROPERTYVALUE", "WRITEBUFFERPROPVALUE" },
                new Argument[] { new ByteArgument("FLAGS1", "X2", 0x00, 0xff), new ByteArgument("FLAGS2", "X2", 0x00, 0xff), new ByteArgument("REGISTER", "##0", 0x00, 0xFF) });

            operationsTable[0x4A] = new Operation(0x4A, 100, Version.SGS75, new String[] { "LOAD_WIN", "LOADWIN" }, 
                new Argument[] { new StringArgument("FILE", false, false) });

            operationsTable[0x4B] = new Operation(0x4B, 100, Version.SGS75, new String[] { "SET_CARET_POSITION", "SET_CARET_POS", "SETCARETPOSITION", "SETCARETPOS" }, 
                new Argument[] { new WordArgument("LEFT", "####0", 0x0000, 0xFFFF), new WordArgument("TOP", "####0", 0x0000, 0xFFFF) });

            // Entries for opcodes with an undetermined meaning use hex formats (X4) and low
            // confidence factors. The arguments still fix the encoded length, so they must match
            // the real byte layout even where the meaning is unknown.
            operationsTable[0x4C] = new Operation(0x4C, 10, Version.SGS81, new String[] { "UNKNOWN_VIDEO_EFFECT_4C", "UNKNOWNVIDEOEFFECT4C" },
                new Argument[] { new WordArgument("WORD1", "X4", 0x0000, 0xFFFF), new WordArgument("WORD2", "X4", 0x0000, 0xFFFF), new WordArgument("WORD3", "X4", 0x0000, 0xFFFF), new WordArgument("WORD4", "X4", 0x0000, 0xFFFF) });

            operationsTable[0x4D] = new Operation(0x4D, 70, Version.SGS81, new String[] { "DISABLE_BUFFER_PROPERTIES_SYNC", "DISABLE_BUFFER_PROP_SYNC", "DISABLEBUFFERPROPERTIESSYNC", "DISABLEBUFFERPROPSYNC" },
                new Argument[] { });

            operationsTable[0x4E] = new Operation(0x4E, 70, Version.SGS81, new String[] { "ENABLE_BUFFER_PROPERTIES_SYNC", "ENABLE_BUFFER_PROP_SYNC", "ENABLEBUFFERPROPERTIESSYNC", "ENABLEBUFFERPROPSYNC" },
                new Argument[] { });

            operationsTable[0x4F] = new Operation(0x4F, 30, Version.SGS81, new String[] { "UPDATE_BUFFER_PROPERTY_WITH_SYNC", "UPDATE_BUFFER_PROP_WITH_SYNC", "UPDATEBUFFERPROPERTYWITHSYNC", "UPDATEBUFFERPROPWITHSYNC" },
                new Argument[] { new ByteArgument("IMAGE", "##0", 0x00, 0x07) });

            operationsTable[0x50] = new Operation(0x50, 100, Version.SGS81, new String[] { "FADE_IN_VIEWPORT_FULL_COLOR", "FADE_IN_FULL_COLOR", "FADE_IN_VIEWPORT_FULLCOLOR", "FADE_IN_FULLCOLOR", "FADE_IN_VIEWPORT_RGB", "FADE_IN_RGB", "FADEINVIEWPORTFULLCOLOR", "FADEINFULLCOLOR", "FADEINVIEWPORTRGB", "FADEINRGB" },
                new Argument[] { new ByteArgument("RED", "X2", 0x00, 0xFF), new ByteArgument("GREEN", "X2", 0x00, 0xFF), new ByteArgument("BLUE", "X2", 0x00, 0xFF), new WordArgument("CYCLES", "####0", 0x0001, 0xFFFF) });

            operationsTable[0x51] = new Operation(0x51, 100, Version.SGS81, new String[] { "FADE_OUT_VIEWPORT_FULL_COLOR", "FADE_OUT_FULL_COLOR", "FADE_OUT_VIEWPORT_FULLCOLOR", "FADE_OUT_FULLCOLOR", "FADE_OUT_VIEWPORT_RGB", "FADE_OUT_RGB", "FADEOUTVIEWPORTFULLCOLOR", "FADEOUTFULLCOLOR", "FADEOUTVIEWPORTRGB", "FADEOUTRGB" },
                new Argument[] { new ByteArgument("RED", "X2", 0x00, 0xFF), new ByteArgument("GREEN", "X2", 0x00, 0xFF), new ByteArgument("BLUE", "X2", 0x00, 0xFF), new WordArgument("CYCLES", "####0", 0x0001, 0xFFFF) });

            operationsTable[0x52] = new Operation(0x52, 20, Version.SGS84, new String[] { "SET_UNKNOWN_MASK_STATE", "SETUNKNOWNMASKSTATE" },
                new Argument[] { new ByteArgument("VALUE", "##0", 0x00, 0x02) });

            operationsTable[0x53] = new Operation(0x53, 100, Version.SGS84, new String[] { "ENABLE_REPEAT_MENU", "ENABLEREPEATMENU" },
                new Argument[] { new LabelArgument("ON_SELECTION_JUMP_TO") });

            operationsTable[0x54] = new Operation(0x54, 100, Version.SGS84, new String[] { "DISABLE_REPEAT_MENU", "DISABLEREPEATMENU" },
                new Argument[] { });

            operationsTable[0x55] = new Operation(0x55, 100, Version.SGS88, new String[] { "SET_VISIBLE_PALETTE_RANGE", "SETVISIBLEPALETTERANGE" },
                new Argument[] { new ByteArgument("START", "##0", 0x00, 0xFF), new ByteArgument("END", "##0", 0x00, 0xFF) });

            operationsTable[0x56] = new Operation(0x56, 50, Version.SGS88, new String[] { "CLEAR_STATE_WITH_REGKEY", "CLEARSTATEWITH_REGKEY" },
                new Argument[] { new StringArgument("REGKEY", false, false) });

            operationsTable[0x57] = new Operation(0x57, 50, Version.SGS88, new String[] { "SAVE_STATE_WITH_REGKEY", "SAVESTATEWITH_REGKEY" },
                new Argument[] { new StringArgument("REGKEY", false, false) });

            operationsTable[0x58] = new Operation(0x58, 100, Version.SGS88, new String[] { "COPY" },
                new Argument[] { new ByteArgument("TO_REGISTER", "##0", 0x00, 0xFF), new ByteArgument("FROM_REGISTER", "##0", 0x00, 0xFF) });

            operationsTable[0x59] = new Operation(0x59, 10, Version.SGS90, new String[] { "UNKNOWN_DIVIDE_OPERATION", "UNKNOWNDIVIDEOPERATION" },
                new Argument[] { new ByteArgument("INDEX", "##0", 0x00, 0xFF), new WordArgument("EACH_VALUE", "X4", 0x0000, 0xFFFF), new WordArgument("TOTAL_VALUE", "X4", 0x0000, 0xFFFF), new WordArgument("UNUSED1", "X4", 0x0000, 0xFFFF), new WordArgument("UNUSED2", "X4", 0x0000, 0xFFFF), new WordArgument("DIVISOR", "####0", 0x0000, 0xFFFF) });

            operationsTable[0x5A] = new Operation(0x5A, 30, Version.SGS90, new String[] { "UPDATE_BUFFER_PROPERTY_5A", "UPDATE_BUFFER_PROP_5A", "UPDATEBUFFERPROPERTY5A", "UPDATEBUFFERPROP5A" },
                new Argument[] { new ByteArgument("BUFFER", "##0", 0x00, 0x1F) });

            // Index 1 points at COUNT, the second argument, following the same count-position rule
            // as the other array arguments.
            operationsTable[0x5B] = new Operation(0x5B, 20, Version.SGS98, new String[] { "BUFFER_PROPERTIES_DOUBLE_WORD_ARRAY_OPERATION", "BUFFER_PROPS_DOUBLE_WORD_ARRAY_OPERATION", "BUFFERPROPERTIESDOUBLEWORDARRAYOPERATION", "BUFFERPROPSDOUBLEWORDARRAYOPERATION" },
                new Argument[] { new ByteArgument("INDEX", "##0", 0x00, 0xFF), new ByteArgument("COUNT", "##0", 0x01, 0xFF), new Opcode5BArrayArgument("ARRAY", 1) });

            operationsTable[0x5C] = new Operation(0x5C, 50, Version.SGS98, new String[] { "CLEAR_SCROLL_PROPERTIES_5C", "CLEAR_SCROLL_PROPS_5C", "CLEARSCROLLPROPERTIES5C", "CLEARSCROLLPROPS5C" },
                new Argument[] { new ByteArgument("BUFFER", "##0", 0x00, 0x1F) });

            operationsTable[0x5D] = new Operation(0x5D, 30, Version.SGS98, new String[] { "SET_UNKNOWN_MIDI_PROPERTIES_5D", "SET_UNKNOWN_MIDI_PROPS_5D", "SETUNKNOWNMIDIPROPERTIES5D", "SETUNKNOWNMIDIPROPS5D" },
                new Argument[] { new ByteArgument("FLAGS", "X2", 0x00, 0xFF) });

            operationsTable[0x5E] = new Operation(0x5E, 100, Version.SGS98, new String[] { "FADE_OUT_MIDI", "FADEOUTMIDI" },
                new Argument[] { new WordArgument("CYCLES", "####0", 0x0000, 0xFFFF) });

            operationsTable[0x5F] = new Operation(0x5F, 90, Version.SGS98, new String[] { "NOP" },
                new Argument[] { });

            operationsTable[0x60] = new Operation(0x60, 30, Version.SGS98, new String[] { "SET_UNKNOWN_MIDI_PROPERTIES_60", "SET_UNKNOWN_MIDI_PROPS_60", "SETUNKNOWNMIDIPROPERTIES60", "SETUNKNOWNMIDIPROPS60" },
                new Argument[] { new ByteArgument("STREAM", "##0", 0x00, -27), new WordArgument("WORD", "####0", 0x0000, 0xFFFF) });

            operationsTable[0x61] = new Operation(0x61, 30, Version.SGS98, new String[] { "SET_ADVANCED_SCROLL_PROPERTIES", "SET_ADVANCED_SCROLL_PROPS", "SETADVANCEDSCROLLPROPERTIES", "SETADVANCEDSCROLLPROPS" },
                new Argument[] { new ByteArgument("BUFFER", "##0", 0x00, 0x1F), new WordArgument("WORD1", "X4", 0x0000, 0xFFFF), new WordArgument("WORD2", "X4", 0x0000, 0xFFFF), new WordArgument("WORD3", "X4", 0x0000, 0xFFFF), new WordArgument("WORD4", "X4", 0x0000, 0xFFFF) });

            operationsTable[0x62] = new Operation(0x62, 100, Version.SGS98, new String[] { "SET_REPLAY_MODE", "SETREPLAYMODE" },
                new Argument[] { new ByteArgument("VALUE", "##0", 0x00, 0x03) });

            operationsTable[0x63] = new Operation(0x63, 100, Version.SGS99, new String[] { "SET_MAXIMUM_ENABLED_PCM_STREAM", "SET_MAX_ENABLED_PCM_STREAM", "SETMAXIMUMENABLEDPCMSTREAM", "SETMAXENABLEDPCMSTREAM" },
                new Argument[] { new ByteArgument("STREAM", "##0", 0x00, -27) });

            // Index 0 points at COUNT, the first and only scalar argument of this entry.
            operationsTable[0x64] = new Operation(0x64, 20, Version.SGS101, new String[] { "PALETTE_SHIFT_OPERATION_64", "PALETTE_SHIFT_OP_64", "PALETTESHIFTOPERATION64", "PALETTESHIFTOP64" },
                new Argument[] { new ByteArgument("COUNT", "##0", 0x00, 0xFF), new Opcode64ArrayArgument("ARRAY", 0) });

            operationsTable[0x65] = new Operation(0x65, 100, Version.SGS101, new String[] { "ENABLE_MAXIMUM_CD_AUDIO_STREAM", "ENABLE_MAX_CD_AUDIO_STREAM", "ENABLEMAXIMUMCDAUDIOSTREAM", "ENABLEMAXCDAUDIOSTREAM" },
                new Argument[] { new ByteArgument("STREAM", "##0", 0x00, -27) });

            operationsTable[0x66] = new Operation(0x66, 90, Version.SGS105, new String[] { "SET_BUFFER_FOR_WRITE_BUFFER_PROPERTY_VALUE", "SET_BUFFER_FOR_WRITE_BUFFER_PROP_VALUE", "SETBUFFERFORWRITEBUFFERPROPERTYVALUE", "SETBUFFERFORWRITEBUFFERPROPVALUE" },
                new Argument[] { new ByteArgument("BUFFER", "##0", 0x00, 0x1F) });

            operationsTable[0x67] = new Operation(0x67, 100, Version.SGS105, new String[] { "ENABLE_LANGUAGE_MENU", "ENABLELANGUAGEMENU" },
                new Argument[] { });

            operationsTable[0x68] = new Operation(0x68, 100, Version.SGS105, new String[] { "DISPLAY_TEXT_FROM_FILE", "DISPLAYTEXTFROMFILE" },
                new Argument[] { new WordArgument("LINE", "####0", 0x0000, 0xFFFF) });

            // Index 3 points at CHOICES (REGISTER 0, LEFT 1, TOP 2, CHOICES 3). The array is a
            // WordArrayArgument, unlike the StringArrayArgument of the non-file variant at 0x3E.
            operationsTable[0x69] = new Operation(0x69, 90, Version.SGS105, new String[] { "DISPLAY_HOT_ZONE_TEXT_FROM_FILE", "DISPLAYHOTZONETEXTFROMFILE" },
                new Argument[] { new ByteArgument("REGISTER", "##0", 0x00, 0xFF), new WordArgument("LEFT", "####0", 0x0000, 0xFFFF), new WordArgument("TOP", "####0", 0x0000, 0xFFFF), new ByteArgument("CHOICES", "##0", 0x01, 0xFF), new WordArrayArgument("LINES", 3) });

            operationsTable[0x6A] = new Operation(0x6A, 100, Version.SGS108, new String[] { "WRITE_RANDOM", "WRITERANDOM" },
                new Argument[] { new ByteArgument("REGISTER", "##0", 0x00, 0xFF), new WordArgument("MODULO", "####0", 0x0001, 0xFFFF) });

            operationsTable[0x6B] = new Operation(0x6B, 100, Version.SGS108, new String[] { "LOAD_PCM_WITH_DELAY", "LOADPCMWITHDELAY" },
                new Argument[] { new ByteArgument("STREAM", "##0", 0x00, -27), new WordArgument("TENTH_SECONDS", "####0", 0x0000, 0xFFFF), new StringArgument("FILE", false, false) });

            operationsTable[0x6C] = new Operation(0x6C, 100, Version.SGS108, new String[] { "REPEAT_PCM", "REPEATPCM" },
                new Argument[] { new BooleanArgument("INFINITE") });

            operationsTable[0x6D] = new Operation(0x6D, 70, Version.SGS118, new String[] { "JUMP_IF_BUFFER_PROPERTY_6D6E_NOT_ZERO", "JUMPIFBUFFERPROPERTY6D6ENOTZERO" },
                new Argument[] { new ByteArgument("BUFFER", "##0", 0x00, 0x1F), new LabelArgument("TO") });

            operationsTable[0x6E] = new Operation(0x6E, 70, Version.SGS118, new String[] { "READ_BUFFER_PROPERTY_6D6E", "READBUFFERPROPERTY6D6E" },
                new Argument[] { new ByteArgument("REGISTER", "##0", 0x00, 0xFF), new ByteArgument("BUFFER", "##0", 0x00, 0x1F) });

            operationsTable[0x6F] = new Operation(0x6F, 100, Version.SGS118, new String[] { "JUMP_IF_REGISTER1_EQUALS_REGISTER2", "JUMPIFREGISTER1EQUALSREGISTER2" },
                new Argument[] { new ByteArgument("REGISTER1", "##0", 0x00, 0xFF), new ByteArgument("REGISTER2", "##0", 0x00, 0xFF), new LabelArgument("TO") });

            operationsTable[0x70] = new Operation(0x70, 100, Version.SGS118, new String[] { "JUMP_IF_REGISTER1_NOT_EQUAL_REGISTER2", "JUMP_IF_REGISTER1_UNEQUAL_REGISTER2", "JUMPIFREGISTER1NOTEQUALREGISTER2", "JUMPIFREGISTER1UNEQUALREGISTER2" },
                new Argument[] { new ByteArgument("REGISTER1", "##0", 0x00, 0xFF), new ByteArgument("REGISTER2", "##0", 0x00, 0xFF), new LabelArgument("TO") });

            operationsTable[0x71] = new Operation(0x71, 90, Version.SGS118, new String[] { "JUMP_IF_REGISTER1_LESS_THAN_OR_EQUAL_REGISTER2", "JUMPIFREGISTER1LESSTHANOREQUALREGISTER2" },
                new Argument[] { new ByteArgument("REGISTER1", "##0", 0x00, 0xFF), new ByteArgument("REGISTER2", "##0", 0x00, 0xFF), new LabelArgument("TO") });

            operationsTable[0x72] = new Operation(0x72, 90, Version.SGS118, new String[] { "JUMP_IF_REGISTER1_GREATER_THAN_OR_EQUAL_REGISTER2", "JUMPIFREGISTER1GREATERTHANOREQUALREGISTER2" },
                new Argument[] { new ByteArgument("REGISTER1", "##0", 0x00, 0xFF), new ByteArgument("REGISTER2", "##0", 0x00, 0xFF), new LabelArgument("TO") });

            operationsTable[0x73] = new Operation(0x73, 100, Version.SGS118, new String[] { "DISPLAY_FREE_FLOATING_TEXT", "DISPLAYFREEFLOATINGTEXT" },
                new Argument[] { new StringArgument("TEXT", true, true) });

            operationsTable[0x74] = new Operation(0x74, 100, Version.SGS118, new String[] { "SET_FREE_FLOATING_TEXT_COLOR", "SETFREEFLOATINGTEXTCOLOR" },
                new Argument[] { new ByteArgument("RED", "X2", 0x00, 0xFF), new ByteArgument("GREEN", "X2", 0x00, 0xFF), new ByteArgument("BLUE", "X2", 0x00, 0xFF) });

            operationsTable[0x75] = new Operation(0x75, 100, Version.SGS118, new String[] { "SET_FREE_FLOATING_TEXT_POSITION", "SETFREEFLOATINGTEXTPOSITION" },
                new Argument[] { new WordArgument("LEFT", "####0", 0x0000, 0xFFFF), new WordArgument("TOP", "####0", 0x0000, 0xFFFF) });

            operationsTable[0x76] = new Operation(0x76, 80, Version.SGS118, new String[] { "SHOW_NAME_ENTRY_DIALOG", "SHOWNAMEENTRYDIALOG" },
                new Argument[] { });

            operationsTable[0x77] = new Operation(0x77, 0, Version.Unrestricted, new String[] { "UNKNOWN_77", "UNKNOWN77" },
                new Argument[] { });

            operationsTable[0x78] = new Operation(0x78, 30, Version.SGS120, new String[] { "SET_UNKNOWN_PCM_FLAG", "SETUNKNOWNPCMFLAG" },
                new Argument[] { new BooleanArgument("ENABLE") });

            operationsTable[0x79] = new Operation(0x79, 60, Version.SGS122, new String[] { "SET_CHARACTER_FACING_FROM_REGISTER", "SETCHARACTERFACINGFROMREGISTER" },
                new Argument[] { new ByteArgument("REGISTER", "##0", 0x00, 0xFF) });

            operationsTable[0x7A] = new Operation(0x7A, 100, Version.SGS122, new String[] { "JUMP_IF_LAST_READ_AND_VALUE_NOT_EQUAL_ZERO", "JUMP_IF_LAST_READ_AND_VALUE_UNEQUAL_ZERO", "JUMPIFLASTREADANDVALUENOTEQUALZERO", "JUMPIFLASTREADANDVALUEUNEQUALZERO" },
                new Argument[] { new WordArgument("VALUE", "####0", 0x0000, 0xFFFF), new LabelArgument("TO") });

            operationsTable[0x7B] = new Operation(0x7B, 90, Version.SGS123, new String[] { "DRAW_BMP", "DRAWBMP" },
                new Argument[] { new WordArgument("LEFT", "####0", 0x0000, 0xFFFF), new WordArgument("TOP", "####0", 0x0000, 0xFFFF), new StringArgument("FILE", false, false) });

            // From 0x7C through 0xFF every slot uses the same placeholder form: confidence 0,
            // Version.Unrestricted and no arguments.
            operationsTable[0x7C] = new Operation(0x7C, 0, Version.Unrestricted, new String[] { "UNKNOWN_7C", "UNKNOWN7C" },
                new Argument[] { });

            operationsTable[0x7D] = new Operation(0x7D, 0, Version.Unrestricted, new String[] { "UNKNOWN_7D", "UNKNOWN7D" },
                new Argument[] { });

            operationsTable[0x7E] = new Operation(0x7E, 0, Version.Unrestricted, new String[] { "UNKNOWN_7E", "UNKNOWN7E" },
                new Argument[] { });

            operationsTable[0x7F] = new Operation(0x7F, 0, Version.Unrestricted, new String[] { "UNKNOWN_7F", "UNKNOWN7F" },
                new Argument[] { });

            operationsTable[0x80] = new Operation(0x80, 0, Version.Unrestricted, new String[] { "UNKNOWN_80", "UNKNOWN80" },
                new Argument[] { });

            operationsTable[0x81] = new Operation(0x81, 0, Version.Unrestricted, new String[] { "UNKNOWN_81", "UNKNOWN81" },
                new Argument[] { });

            operationsTable[0x82] = new Operation(0x82, 0, Version.Unrestricted, new String[] { "UNKNOWN_82", "UNKNOWN82" },
                new Argument[] { });

            operationsTable[0x83] = new Operation(0x83, 0, Version.Unrestricted, new String[] { "UNKNOWN_83", "UNKNOWN83" },
                new Argument[] { });

            operationsTable[0x84] = new Operation(0x84, 0, Version.Unrestricted, new String[] { "UNKNOWN_84", "UNKNOWN84" },
                new Argument[] { });

            operationsTable[0x85] = new Operation(0x85, 0, Version.Unrestricted, new String[] { "UNKNOWN_85", "UNKNOWN85" },
                new Argument[] { });

            operationsTable[0x86] = new Operation(0x86, 0, Version.Unrestricted, new String[] { "UNKNOWN_86", "UNKNOWN86" },
                new Argument[] { });

            operationsTable[0x87] = new Operation(0x87, 0, Version.Unrestricted, new String[] { "UNKNOWN_87", "UNKNOWN87" },
                new Argument[] { });

            operationsTable[0x88] = new Operation(0x88, 0, Version.Unrestricted, new String[] { "UNKNOWN_88", "UNKNOWN88" },
                new Argument[] { });

            operationsTable[0x89] = new Operation(0x89, 0, Version.Unrestricted, new String[] { "UNKNOWN_89", "UNKNOWN89" },
                new Argument[] { });

            operationsTable[0x8A] = new Operation(0x8A, 0, Version.Unrestricted, new String[] { "UNKNOWN_8A", "UNKNOWN8A" },
                new Argument[] { });

            operationsTable[0x8B] = new Operation(0x8B, 0, Version.Unrestricted, new String[] { "UNKNOWN_8B", "UNKNOWN8B" },
                new Argument[] { });

            operationsTable[0x8C] = new Operation(0x8C, 0, Version.Unrestricted, new String[] { "UNKNOWN_8C", "UNKNOWN8C" },
                new Argument[] { });

            operationsTable[0x8D] = new Operation(0x8D, 0, Version.Unrestricted, new String[] { "UNKNOWN_8D", "UNKNOWN8D" },
                new Argument[] { });

            operationsTable[0x8E] = new Operation(0x8E, 0, Version.Unrestricted, new String[] { "UNKNOWN_8E", "UNKNOWN8E" },
                new Argument[] { });

            operationsTable[0x8F] = new Operation(0x8F, 0, Version.Unrestricted, new String[] { "UNKNOWN_8F", "UNKNOWN8F" },
                new Argument[] { });

            operationsTable[0x90] = new Operation(0x90, 0, Version.Unrestricted, new String[] { "UNKNOWN_90", "UNKNOWN90" },
                new Argument[] { });

            operationsTable[0x91] = new Operation(0x91, 0, Version.Unrestricted, new String[] { "UNKNOWN_91", "UNKNOWN91" },
                new Argument[] { });

            operationsTable[0x92] = new Operation(0x92, 0, Version.Unrestricted, new String[] { "UNKNOWN_92", "UNKNOWN92" },
                new Argument[] { });

            operationsTable[0x93] = new Operation(0x93, 0, Version.Unrestricted, new String[] { "UNKNOWN_93", "UNKNOWN93" },
                new Argument[] { });

            operationsTable[0x94] = new Operation(0x94, 0, Version.Unrestricted, new String[] { "UNKNOWN_94", "UNKNOWN94" },
                new Argument[] { });

            operationsTable[0x95] = new Operation(0x95, 0, Version.Unrestricted, new String[] { "UNKNOWN_95", "UNKNOWN95" },
                new Argument[] { });

            operationsTable[0x96] = new Operation(0x96, 0, Version.Unrestricted, new String[] { "UNKNOWN_96", "UNKNOWN96" },
                new Argument[] { });

            operationsTable[0x97] = new Operation(0x97, 0, Version.Unrestricted, new String[] { "UNKNOWN_97", "UNKNOWN97" },
                new Argument[] { });

            operationsTable[0x98] = new Operation(0x98, 0, Version.Unrestricted, new String[] { "UNKNOWN_98", "UNKNOWN98" },
                new Argument[] { });

            operationsTable[0x99] = new Operation(0x99, 0, Version.Unrestricted, new String[] { "UNKNOWN_99", "UNKNOWN99" },
                new Argument[] { });

            operationsTable[0x9A] = new Operation(0x9A, 0, Version.Unrestricted, new String[] { "UNKNOWN_9A", "UNKNOWN9A" },
                new Argument[] { });

            operationsTable[0x9B] = new Operation(0x9B, 0, Version.Unrestricted, new String[] { "UNKNOWN_9B", "UNKNOWN9B" },
                new Argument[] { });

            operationsTable[0x9C] = new Operation(0x9C, 0, Version.Unrestricted, new String[] { "UNKNOWN_9C", "UNKNOWN9C" },
                new Argument[] { });

            operationsTable[0x9D] = new Operation(0x9D, 0, Version.Unrestricted, new String[] { "UNKNOWN_9D", "UNKNOWN9D" },
                new Argument[] { });

            operationsTable[0x9E] = new Operation(0x9E, 0, Version.Unrestricted, new String[] { "UNKNOWN_9E", "UNKNOWN9E" },
                new Argument[] { });

            operationsTable[0x9F] = new Operation(0x9F, 0, Version.Unrestricted, new String[] { "UNKNOWN_9F", "UNKNOWN9F" },
                new Argument[] { });

            operationsTable[0xA0] = new Operation(0xA0, 0, Version.Unrestricted, new String[] { "UNKNOWN_A0", "UNKNOWNA0" },
                new Argument[] { });

            operationsTable[0xA1] = new Operation(0xA1, 0, Version.Unrestricted, new String[] { "UNKNOWN_A1", "UNKNOWNA1" },
                new Argument[] { });

            operationsTable[0xA2] = new Operation(0xA2, 0, Version.Unrestricted, new String[] { "UNKNOWN_A2", "UNKNOWNA2" },
                new Argument[] { });

            operationsTable[0xA3] = new Operation(0xA3, 0, Version.Unrestricted, new String[] { "UNKNOWN_A3", "UNKNOWNA3" },
                new Argument[] { });

            operationsTable[0xA4] = new Operation(0xA4, 0, Version.Unrestricted, new String[] { "UNKNOWN_A4", "UNKNOWNA4" },
                new Argument[] { });

            operationsTable[0xA5] = new Operation(0xA5, 0, Version.Unrestricted, new String[] { "UNKNOWN_A5", "UNKNOWNA5" },
                new Argument[] { });

            operationsTable[0xA6] = new Operation(0xA6, 0, Version.Unrestricted, new String[] { "UNKNOWN_A6", "UNKNOWNA6" },
                new Argument[] { });

            operationsTable[0xA7] = new Operation(0xA7, 0, Version.Unrestricted, new String[] { "UNKNOWN_A7", "UNKNOWNA7" },
                new Argument[] { });

            operationsTable[0xA8] = new Operation(0xA8, 0, Version.Unrestricted, new String[] { "UNKNOWN_A8", "UNKNOWNA8" },
                new Argument[] { });

            operationsTable[0xA9] = new Operation(0xA9, 0, Version.Unrestricted, new String[] { "UNKNOWN_A9", "UNKNOWNA9" },
                new Argument[] { });

            operationsTable[0xAA] = new Operation(0xAA, 0, Version.Unrestricted, new String[] { "UNKNOWN_AA", "UNKNOWNAA" },
                new Argument[] { });

            operationsTable[0xAB] = new Operation(0xAB, 0, Version.Unrestricted, new String[] { "UNKNOWN_AB", "UNKNOWNAB" },
                new Argument[] { });

            operationsTable[0xAC] = new Operation(0xAC, 0, Version.Unrestricted, new String[] { "UNKNOWN_AC", "UNKNOWNAC" },
                new Argument[] { });

            operationsTable[0xAD] = new Operation(0xAD, 0, Version.Unrestricted, new String[] { "UNKNOWN_AD", "UNKNOWNAD" },
                new Argument[] { });

            operationsTable[0xAE] = new Operation(0xAE, 0, Version.Unrestricted, new String[] { "UNKNOWN_AE", "UNKNOWNAE" },
                new Argument[] { });

            operationsTable[0xAF] = new Operation(0xAF, 0, Version.Unrestricted, new String[] { "UNKNOWN_AF", "UNKNOWNAF" },
                new Argument[] { });

            operationsTable[0xB0] = new Operation(0xB0, 0, Version.Unrestricted, new String[] { "UNKNOWN_B0", "UNKNOWNB0" },
                new Argument[] { });

            operationsTable[0xB1] = new Operation(0xB1, 0, Version.Unrestricted, new String[] { "UNKNOWN_B1", "UNKNOWNB1" },
                new Argument[] { });

            operationsTable[0xB2] = new Operation(0xB2, 0, Version.Unrestricted, new String[] { "UNKNOWN_B2", "UNKNOWNB2" },
                new Argument[] { });

            operationsTable[0xB3] = new Operation(0xB3, 0, Version.Unrestricted, new String[] { "UNKNOWN_B3", "UNKNOWNB3" },
                new Argument[] { });

            operationsTable[0xB4] = new Operation(0xB4, 0, Version.Unrestricted, new String[] { "UNKNOWN_B4", "UNKNOWNB4" },
                new Argument[] { });

            operationsTable[0xB5] = new Operation(0xB5, 0, Version.Unrestricted, new String[] { "UNKNOWN_B5", "UNKNOWNB5" },
                new Argument[] { });

            operationsTable[0xB6] = new Operation(0xB6, 0, Version.Unrestricted, new String[] { "UNKNOWN_B6", "UNKNOWNB6" },
                new Argument[] { });

            operationsTable[0xB7] = new Operation(0xB7, 0, Version.Unrestricted, new String[] { "UNKNOWN_B7", "UNKNOWNB7" },
                new Argument[] { });

            operationsTable[0xB8] = new Operation(0xB8, 0, Version.Unrestricted, new String[] { "UNKNOWN_B8", "UNKNOWNB8" },
                new Argument[] { });

            operationsTable[0xB9] = new Operation(0xB9, 0, Version.Unrestricted, new String[] { "UNKNOWN_B9", "UNKNOWNB9" },
                new Argument[] { });

            operationsTable[0xBA] = new Operation(0xBA, 0, Version.Unrestricted, new String[] { "UNKNOWN_BA", "UNKNOWNBA" },
                new Argument[] { });

            operationsTable[0xBB] = new Operation(0xBB, 0, Version.Unrestricted, new String[] { "UNKNOWN_BB", "UNKNOWNBB" },
                new Argument[] { });

            operationsTable[0xBC] = new Operation(0xBC, 0, Version.Unrestricted, new String[] { "UNKNOWN_BC", "UNKNOWNBC" },
                new Argument[] { });

            operationsTable[0xBD] = new Operation(0xBD, 0, Version.Unrestricted, new String[] { "UNKNOWN_BD", "UNKNOWNBD" },
                new Argument[] { });

            operationsTable[0xBE] = new Operation(0xBE, 0, Version.Unrestricted, new String[] { "UNKNOWN_BE", "UNKNOWNBE" },
                new Argument[] { });

            operationsTable[0xBF] = new Operation(0xBF, 0, Version.Unrestricted, new String[] { "UNKNOWN_BF", "UNKNOWNBF" },
                new Argument[] { });

            operationsTable[0xC0] = new Operation(0xC0, 0, Version.Unrestricted, new String[] { "UNKNOWN_C0", "UNKNOWNC0" },
                new Argument[] { });

            operationsTable[0xC1] = new Operation(0xC1, 0, Version.Unrestricted, new String[] { "UNKNOWN_C1", "UNKNOWNC1" },
                new Argument[] { });

            operationsTable[0xC2] = new Operation(0xC2, 0, Version.Unrestricted, new String[] { "UNKNOWN_C2", "UNKNOWNC2" },
                new Argument[] { });

            operationsTable[0xC3] = new Operation(0xC3, 0, Version.Unrestricted, new String[] { "UNKNOWN_C3", "UNKNOWNC3" },
                new Argument[] { });

            operationsTable[0xC4] = new Operation(0xC4, 0, Version.Unrestricted, new String[] { "UNKNOWN_C4", "UNKNOWNC4" },
                new Argument[] { });

            operationsTable[0xC5] = new Operation(0xC5, 0, Version.Unrestricted, new String[] { "UNKNOWN_C5", "UNKNOWNC5" },
                new Argument[] { });

            operationsTable[0xC6] = new Operation(0xC6, 0, Version.Unrestricted, new String[] { "UNKNOWN_C6", "UNKNOWNC6" },
                new Argument[] { });

            operationsTable[0xC7] = new Operation(0xC7, 0, Version.Unrestricted, new String[] { "UNKNOWN_C7", "UNKNOWNC7" },
                new Argument[] { });

            operationsTable[0xC8] = new Operation(0xC8, 0, Version.Unrestricted, new String[] { "UNKNOWN_C8", "UNKNOWNC8" },
                new Argument[] { });

            operationsTable[0xC9] = new Operation(0xC9, 0, Version.Unrestricted, new String[] { "UNKNOWN_C9", "UNKNOWNC9" },
                new Argument[] { });

            operationsTable[0xCA] = new Operation(0xCA, 0, Version.Unrestricted, new String[] { "UNKNOWN_CA", "UNKNOWNCA" },
                new Argument[] { });

            operationsTable[0xCB] = new Operation(0xCB, 0, Version.Unrestricted, new String[] { "UNKNOWN_CB", "UNKNOWNCB" },
                new Argument[] { });

            operationsTable[0xCC] = new Operation(0xCC, 0, Version.Unrestricted, new String[] { "UNKNOWN_CC", "UNKNOWNCC" },
                new Argument[] { });

            operationsTable[0xCD] = new Operation(0xCD, 0, Version.Unrestricted, new String[] { "UNKNOWN_CD", "UNKNOWNCD" },
                new Argument[] { });

            operationsTable[0xCE] = new Operation(0xCE, 0, Version.Unrestricted, new String[] { "UNKNOWN_CE", "UNKNOWNCE" },
                new Argument[] { });

            operationsTable[0xCF] = new Operation(0xCF, 0, Version.Unrestricted, new String[] { "UNKNOWN_CF", "UNKNOWNCF" },
                new Argument[] { });

            operationsTable[0xD0] = new Operation(0xD0, 0, Version.Unrestricted, new String[] { "UNKNOWN_D0", "UNKNOWND0" },
                new Argument[] { });

            operationsTable[0xD1] = new Operation(0xD1, 0, Version.Unrestricted, new String[] { "UNKNOWN_D1", "UNKNOWND1" },
                new Argument[] { });

            operationsTable[0xD2] = new Operation(0xD2, 0, Version.Unrestricted, new String[] { "UNKNOWN_D2", "UNKNOWND2" },
                new Argument[] { });

            operationsTable[0xD3] = new Operation(0xD3, 0, Version.Unrestricted, new String[] { "UNKNOWN_D3", "UNKNOWND3" },
                new Argument[] { });

            operationsTable[0xD4] = new Operation(0xD4, 0, Version.Unrestricted, new String[] { "UNKNOWN_D4", "UNKNOWND4" },
                new Argument[] { });

            operationsTable[0xD5] = new Operation(0xD5, 0, Version.Unrestricted, new String[] { "UNKNOWN_D5", "UNKNOWND5" },
                new Argument[] { });

            operationsTable[0xD6] = new Operation(0xD6, 0, Version.Unrestricted, new String[] { "UNKNOWN_D6", "UNKNOWND6" },
                new Argument[] { });

            operationsTable[0xD7] = new Operation(0xD7, 0, Version.Unrestricted, new String[] { "UNKNOWN_D7", "UNKNOWND7" },
                new Argument[] { });

            operationsTable[0xD8] = new Operation(0xD8, 0, Version.Unrestricted, new String[] { "UNKNOWN_D8", "UNKNOWND8" },
                new Argument[] { });

            operationsTable[0xD9] = new Operation(0xD9, 0, Version.Unrestricted, new String[] { "UNKNOWN_D9", "UNKNOWND9" },
                new Argument[] { });

            operationsTable[0xDA] = new Operation(0xDA, 0, Version.Unrestricted, new String[] { "UNKNOWN_DA", "UNKNOWNDA" },
                new Argument[] { });

            operationsTable[0xDB] = new Operation(0xDB, 0, Version.Unrestricted, new String[] { "UNKNOWN_DB", "UNKNOWNDB" },
                new Argument[] { });

            operationsTable[0xDC] = new Operation(0xDC, 0, Version.Unrestricted, new String[] { "UNKNOWN_DC", "UNKNOWNDC" },
                new Argument[] { });

            operationsTable[0xDD] = new Operation(0xDD, 0, Version.Unrestricted, new String[] { "UNKNOWN_DD", "UNKNOWNDD" },
                new Argument[] { });

            operationsTable[0xDE] = new Operation(0xDE, 0, Version.Unrestricted, new String[] { "UNKNOWN_DE", "UNKNOWNDE" },
                new Argument[] { });

            operationsTable[0xDF] = new Operation(0xDF, 0, Version.Unrestricted, new String[] { "UNKNOWN_DF", "UNKNOWNDF" },
                new Argument[] { });

            operationsTable[0xE0] = new Operation(0xE0, 0, Version.Unrestricted, new String[] { "UNKNOWN_E0", "UNKNOWNE0" },
                new Argument[] { });

            operationsTable[0xE1] = new Operation(0xE1, 0, Version.Unrestricted, new String[] { "UNKNOWN_E1", "UNKNOWNE1" },
                new Argument[] { });

            operationsTable[0xE2] = new Operation(0xE2, 0, Version.Unrestricted, new String[] { "UNKNOWN_E2", "UNKNOWNE2" },
                new Argument[] { });

            operationsTable[0xE3] = new Operation(0xE3, 0, Version.Unrestricted, new String[] { "UNKNOWN_E3", "UNKNOWNE3" },
                new Argument[] { });

            operationsTable[0xE4] = new Operation(0xE4, 0, Version.Unrestricted, new String[] { "UNKNOWN_E4", "UNKNOWNE4" },
                new Argument[] { });

            operationsTable[0xE5] = new Operation(0xE5, 0, Version.Unrestricted, new String[] { "UNKNOWN_E5", "UNKNOWNE5" },
                new Argument[] { });

            operationsTable[0xE6] = new Operation(0xE6, 0, Version.Unrestricted, new String[] { "UNKNOWN_E6", "UNKNOWNE6" },
                new Argument[] { });

            operationsTable[0xE7] = new Operation(0xE7, 0, Version.Unrestricted, new String[] { "UNKNOWN_E7", "UNKNOWNE7" },
                new Argument[] { });

            operationsTable[0xE8] = new Operation(0xE8, 0, Version.Unrestricted, new String[] { "UNKNOWN_E8", "UNKNOWNE8" },
                new Argument[] { });

            operationsTable[0xE9] = new Operation(0xE9, 0, Version.Unrestricted, new String[] { "UNKNOWN_E9", "UNKNOWNE9" },
                new Argument[] { });

            operationsTable[0xEA] = new Operation(0xEA, 0, Version.Unrestricted, new String[] { "UNKNOWN_EA", "UNKNOWNEA" },
                new Argument[] { });

            operationsTable[0xEB] = new Operation(0xEB, 0, Version.Unrestricted, new String[] { "UNKNOWN_EB", "UNKNOWNEB" },
                new Argument[] { });

            operationsTable[0xEC] = new Operation(0xEC, 0, Version.Unrestricted, new String[] { "UNKNOWN_EC", "UNKNOWNEC" },
                new Argument[] { });

            operationsTable[0xED] = new Operation(0xED, 0, Version.Unrestricted, new String[] { "UNKNOWN_ED", "UNKNOWNED" },
                new Argument[] { });

            operationsTable[0xEE] = new Operation(0xEE, 0, Version.Unrestricted, new String[] { "UNKNOWN_EE", "UNKNOWNEE" },
                new Argument[] { });

            operationsTable[0xEF] = new Operation(0xEF, 0, Version.Unrestricted, new String[] { "UNKNOWN_EF", "UNKNOWNEF" },
                new Argument[] { });

            operationsTable[0xF0] = new Operation(0xF0, 0, Version.Unrestricted, new String[] { "UNKNOWN_F0", "UNKNOWNF0" },
                new Argument[] { });

            operationsTable[0xF1] = new Operation(0xF1, 0, Version.Unrestricted, new String[] { "UNKNOWN_F1", "UNKNOWNF1" },
                new Argument[] { });

            operationsTable[0xF2] = new Operation(0xF2, 0, Version.Unrestricted, new String[] { "UNKNOWN_F2", "UNKNOWNF2" },
                new Argument[] { });

            operationsTable[0xF3] = new Operation(0xF3, 0, Version.Unrestricted, new String[] { "UNKNOWN_F3", "UNKNOWNF3" },
                new Argument[] { });

            operationsTable[0xF4] = new Operation(0xF4, 0, Version.Unrestricted, new String[] { "UNKNOWN_F4", "UNKNOWNF4" },
                new Argument[] { });

            operationsTable[0xF5] = new Operation(0xF5, 0, Version.Unrestricted, new String[] { "UNKNOWN_F5", "UNKNOWNF5" },
                new Argument[] { });

            operationsTable[0xF6] = new Operation(0xF6, 0, Version.Unrestricted, new String[] { "UNKNOWN_F6", "UNKNOWNF6" },
                new Argument[] { });

            operationsTable[0xF7] = new Operation(0xF7, 0, Version.Unrestricted, new String[] { "UNKNOWN_F7", "UNKNOWNF7" },
                new Argument[] { });

            operationsTable[0xF8] = new Operation(0xF8, 0, Version.Unrestricted, new String[] { "UNKNOWN_F8", "UNKNOWNF8" },
                new Argument[] { });

            operationsTable[0xF9] = new Operation(0xF9, 0, Version.Unrestricted, new String[] { "UNKNOWN_F9", "UNKNOWNF9" },
                new Argument[] { });

            operationsTable[0xFA] = new Operation(0xFA, 0, Version.Unrestricted, new String[] { "UNKNOWN_FA", "UNKNOWNFA" },
                new Argument[] { });

            operationsTable[0xFB] = new Operation(0xFB, 0, Version.Unrestricted, new String[] { "UNKNOWN_FB", "UNKNOWNFB" },
                new Argument[] { });

            operationsTable[0xFC] = new Operation(0xFC, 0, Version.Unrestricted, new String[] { "UNKNOWN_FC", "UNKNOWNFC" },
                new Argument[] { });

            operationsTable[0xFD] = new Operation(0xFD, 0, Version.Unrestricted, new String[] { "UNKNOWN_FD", "UNKNOWNFD" },
                new Argument[] { });

            operationsTable[0xFE] = new Operation(0xFE, 0, Version.Unrestricted, new String[] { "UNKNOWN_FE", "UNKNOWNFE" },
                new Argument[] { });

            operationsTable[0xFF] = new Operation(0xFF, 0, Version.Unrestricted, new String[] { "UNKNOWN_FF", "UNKNOWNFF" },
                new Argument[] { });

            #endregion

            // The only assignment to the static field, done after all 256 slots are filled.
            OperationsTable = operationsTable;
        }

        #endregion

        #region Private

        /// <summary>
        /// Set once in the constructor and exposed through Opcode. GetBytes writes it as the first
        /// byte.
        /// </summary>
        private byte _opcode;
        /// <summary>
        /// Stored and returned unchanged through ConfidenceFactor. Nothing in this class reads it.
        /// </summary>
        private int _confidenceFactor;
        /// <summary>
        /// Compared against a requested Version in IsSupportedVersion. Clone copies it unchanged.
        /// </summary>
        private Version _minimumCompatibleVersion;
        /// <summary>
        /// Shared by reference between a template and every clone made from it. Element 0 is the
        /// default name used when writing text.
        /// </summary>
        private string[] _names;
        /// <summary>
        /// In encoding order. On a template these are the objects built in the static constructor.
        /// On a clone, most of them are fresh instances.
        /// </summary>
        private Argument[] _arguments;

        /// <summary>
        /// Private, so new descriptors come only from the static table or from Clone. The arrays
        /// are stored by reference, not copied.
        /// </summary>
        private Operation(byte opcode, int confidenceFactor, Version minimumCompatibleVersion, String[] names, Argument[] arguments)
        {
            _opcode = opcode;
            _confidenceFactor = confidenceFactor;
            _minimumCompatibleVersion = minimumCompatibleVersion;
            _names = names;
            _arguments = arguments;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Returns the internal array itself, so an element replaced through it is also replaced in
        /// this Operation. Through a template, that change would also be seen by every later lookup
        /// of the same table slot.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification="Arguments require direct access by index.")]
        public Argument[] Arguments
        {
            get { return _arguments; }
        }

        /// <summary>
        /// The value given at construction: 0 for the placeholder UNKNOWN_xx entries and up to 100
        /// for the others in this table.
        /// </summary>
        public int ConfidenceFactor
        {
            get { return _confidenceFactor; }
	    }

        /// <summary>
        /// Always the first entry of the names array, which every table entry supplies. GetString
        /// uses this spelling, so reordering a names list changes the text that is produced.
        /// </summary>
        public String DefaultName
        {
            get { return _names[0]; }
        }

        /// <summary>
        /// Consulted by IsSupportedVersion. For the placeholder entries it is Version.Unrestricted.
        /// </summary>
        public Version MinimumCompatibleVersion
        {
            get { return _minimumCompatibleVersion; }
        }
        
        /// <summary>
        /// Builds a new ReadOnlyCollection wrapper on each call. The wrapper views the same names
        /// array rather than a copy, and callers cannot modify it through the wrapper.
        /// </summary>
        public ReadOnlyCollection<String> Names
        {
            get { return new ReadOnlyCollection<string>(_names); }
        }

        /// <summary>
        /// The byte this operation encodes as, equal to its index in OperationsTable for every
        /// table entry.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly")]  
        public byte Opcode
        {
            get { return _opcode; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Produces a copy of this template in which each recognised argument type is rebuilt from
        /// its own properties, and in which byte and word maximums pass through
        /// GetActualArgumentMaxValue for the given version. Opcode, confidence factor, minimum
        /// version and the names array are carried over as they are. Any argument whose type
        /// matches none of the tests is shared with the template, not copied.
        /// </summary>
        internal Operation Clone(Version version)
        {
            // The result array has the same length and order as the template's, so array count
            // indexes such as 2 for PALETTE still point at the right argument in the copy.
            Argument[] clonedArguments = new Argument[_arguments.Length];

            for (int i = 0; i < clonedArguments.Length; ++i)
            {
                Argument argument = _arguments[i];
                // as yields null instead of throwing when the argument is not an ArrayArgument.
                // Only the array branches below read this variable.
                ArrayArgument arrayArgument = argument as ArrayArgument;

                // The tests run top to bottom, and is also matches derived types. Where one listed
                // type derives from another, this order decides which constructor rebuilds it.
                if (argument is BooleanArgument)
                {
                    clonedArguments[i] = new BooleanArgument(argument.Name);
                }
                else if (argument is ByteArrayArgument)
                {
                    // Array arguments keep their name and count-argument index. Element values are
                    // not carried over from the template by this constructor call.
                    clonedArguments[i] = new ByteArrayArgument(argument.Name, arrayArgument.ElementCountArgumentIndex);
                }
                else if (argument is FrameArrayArgument)
                {
                    // FrameArrayArgument is rebuilt from its name alone, matching the table, which
                    // gives it no count index.
                    clonedArguments[i] = new FrameArrayArgument(argument.Name);
                }
                else if (argument is Opcode5BArrayArgument)
                {
                    clonedArguments[i] = new Opcode5BArrayArgument(argument.Name, arrayArgument.ElementCountArgumentIndex);
                }
                else if (argument is Opcode64ArrayArgument)
                {
                    clonedArguments[i] = new Opcode64ArrayArgument(argument.Name, arrayArgument.ElementCountArgumentIndex);
                }
                else if (argument is PaletteArrayArgument)
                {
                    clonedArguments[i] = new PaletteArrayArgument(argument.Name, arrayArgument.ElementCountArgumentIndex);
                }
                else if (argument is StringArrayArgument)
                {
                    clonedArguments[i] = new StringArrayArgument(argument.Name, arrayArgument.ElementCountArgumentIndex);
                }
                else if (argument is WordArrayArgument)
                {
                    clonedArguments[i] = new WordArrayArgument(argument.Name, arrayArgument.ElementCountArgumentIndex);
                }
                else if (argument is ByteArgument)
                {
                    // Format and minimum are copied as they are. Only the maximum is resolved
                    // against the version, which is how a STREAM maximum of -27 becomes 28 or 27
                    // in the copy.
                    ByteArgument byteArgument = argument as ByteArgument;

                    clonedArguments[i] = new ByteArgument(
                        argument.Name,
                        byteArgument.Format,
                        byteArgument.MinValue,
                        GetActualArgumentMaxValue(byteArgument.MaxValue, version)
                    );
                }
                else if (argument is WordArgument)
                {
                    WordArgument wordArgument = argument as WordArgument;

                    // Words follow the same rule as bytes. Every word maximum in the table is
                    // non-negative, so for these the value passes through unchanged.
                    clonedArguments[i] = new WordArgument(
                        argument.Name,
                        wordArgument.Format,
                        wordArgument.MinValue,
                        GetActualArgumentMaxValue(wordArgument.MaxValue, version)
                    );
                }
                else if (argument is StringArgument)
                {
                    // The two flags are passed back in the same order the table used when it built
                    // the argument.
                    StringArgument stringArgument = argument as StringArgument;

                    clonedArguments[i] = new StringArgument(
                        argument.Name,
                        stringArgument.AllowEscapes,
                        stringArgument.AllowShiftJIS
                    );
                }
                else if (argument is LabelArgument)
                {
                    // The label argument is rebuilt with the same LabelDictionary reference, so
                    // the template and the clone look up labels in one shared dictionary.
                    LabelArgument labelArgument = argument as LabelArgument;

                    clonedArguments[i] = new LabelArgument(
                        argument.Name,
                        labelArgument.LabelDictionary
                    );
                }
                else
                {
                    // The fallback branch reuses the template's instance, so this argument is
                    // shared between the template and the copy.
                    clonedArguments[i] = argument;
                }
            }

            // Names are passed by reference, so the clone and the template share one names array.
            // Only the arguments array is new.
            return new Operation(_opcode, _confidenceFactor, _minimumCompatibleVersion, _names, clonedArguments);
        }

        /// <summary>
        /// Non-negative maximums are real limits and are returned unchanged. A negative value
        /// encodes a limit that depends on the version, and is resolved here.
        /// </summary>
        private static int GetActualArgumentMaxValue(int value, Version version)
        {
            // Zero counts as a real limit here and is returned as is.
            if (value >= 0)
            {
                return value;
            }
            else
            {
                // Example: -27 with SGS122, any later version or Unrestricted returns 0x1C (28).
                // Unrestricted is tested by equality, so where it falls in the Version ordering
                // does not matter here.
                if(value == -27 && ((version >= Version.SGS122) || (version == Version.Unrestricted)))
                {
                    return 0x1C;
                }
 
                // Every other negative value loses its sign. For instance, -27 with SGS108 returns
                // 27, and a hypothetical -5 would return 5 for any version.
                return Math.Abs(value);
            }
        }

        /// <summary>
        /// Returns one byte for the opcode plus the byte count each argument reports. For STOP,
        /// which has no arguments, this is 1. It matches the length of GetBytes only as long as
        /// each argument's GetBytes length equals its own GetByteCount.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public int GetByteCount()
        {
            // Starts at 1 to count the opcode byte that GetBytes always writes first.
            int byteCount = 1;

            foreach (Argument argument in _arguments)
            {
                byteCount += argument.GetByteCount();
            }

            return byteCount;
        }

        /// <summary>
        /// Serializes the instruction as the opcode followed by each argument's bytes, in table
        /// order, with no separators or length prefixes between them. A reader must therefore know
        /// each argument's size from the descriptors themselves.
        /// </summary>
        public byte[] GetBytes()
        {
            List<byte> bytes = new List<byte>();

            // The opcode always comes first. An operation with no arguments encodes as just this
            // byte.
            bytes.Add(this.Opcode);

            foreach (Argument argument in _arguments)
            {
                // Argument order in the table is the wire order, so reordering a table entry's
                // arguments changes the encoding.
                bytes.AddRange(argument.GetBytes());
            }

            return bytes.ToArray();
        }

        /// <summary>
        /// Produces a single line: the default mnemonic followed by each argument's text, every
        /// argument preceded by one space. For example, STOP gives just "STOP". ToString returns
        /// the same value.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public String GetString()
        {
            StringBuilder sb = new StringBuilder();

            // Always uses names[0]. The alternative spellings are never written back out.
            sb.Append(this.DefaultName);

            foreach (var argument in _arguments)
            {
                // The space is written before each argument, so there is no trailing space, and an
                // operation with no arguments gets none.
                sb.Append(' ');
                sb.Append(argument.GetString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Compares the requested version against this operation's minimum. For example, an SGS118
        /// operation is rejected for SGS108 and accepted for SGS118 or later.
        /// </summary>
        public bool IsSupportedVersion(Version version)
        {
            if (version == Version.Unrestricted)
                return true; // Unrestricted, assume it's supported.
            else
                return _minimumCompatibleVersion <= version;
        }

        /// <summary>
        /// Gives the same text as GetString, so debugger displays and string conversion show the
        /// mnemonic followed by its arguments.
        /// </summary>
        public override String ToString()
        {
            return this.GetString();
        }

        #endregion
    }
}
