namespace Dali
{
    /// <summary>
    /// Each member's value is the opcode byte itself, and every byte from 0 to 255 has a member, so
    /// casting any byte to DaliCmd gives a named value. The reserved and undefined entries keep
    /// that full coverage. Renumbering or removing a member breaks the rule that value equals byte.
    /// </summary>
    public enum DaliCmd
    {
        TURN_OFF = 0, // DA0=0
        UP = 1,// DA0=1
        DOWN = 2,// DA0=2
        STEP_UP = 3,// DA0=3
        STEP_DOWN = 4,// DA0=4
        RECALL_MAX_LEVEL = 5,// DA0=5
        RECALL_MIN_LEVEL = 6,// DA0=6
        STEP_DOWN_AND_OFF = 7,// DA0=7
        ON_AND_STEP_UP = 8,// DA0=8
        ENABLE_DAPC_SEQ = 9,// DA0=9
        GO_TO_LAST_ACTIVE_LEVEL = 10,// DA0=10
        CONTINUOUS_UP = 11,// DA0=11
        CONTINUOUS_DOWN = 12,// DA0=12
        Cmd13_RESERVED = 13,// DA0=13
        Cmd14_RESERVED = 14,// DA0=14
        Cmd15_RESERVED = 15,// DA0=15
        /// <summary>
        /// Scene recalls are 16 plus the scene index. For example, scene A (10) gives 16 + 10 = 26.
        /// </summary>
        GO_TO_SCENE_0 = 16,// DA0=16
        GO_TO_SCENE_1 = 17,// DA0=17
        GO_TO_SCENE_2 = 18,// DA0=18
        GO_TO_SCENE_3 = 19,// DA0=19
        GO_TO_SCENE_4 = 20,// DA0=20
        GO_TO_SCENE_5 = 21,// DA0=21
        GO_TO_SCENE_6 = 22,// DA0=22
        GO_TO_SCENE_7 = 23,// DA0=23
        GO_TO_SCENE_8 = 24,// DA0=24
        GO_TO_SCENE_9 = 25,// DA0=25
        GO_TO_SCENE_A = 26,// DA0=26
        GO_TO_SCENE_B = 27,// DA0=27
        GO_TO_SCENE_C = 28,// DA0=28
        GO_TO_SCENE_D = 29,// DA0=29
        GO_TO_SCENE_E = 30,// DA0=30
        GO_TO_SCENE_F = 31,// DA0=31
        RESET = 32, // DA0=32
        STORE_ACTUAL_LEVEL_IN_THE_DTR = 33,// DA0=33
        SAVE_PERSISTENT_VARIABLES = 34,// DA0=34
        /// <summary>
        /// Commands ending in DTR0 take their argument from DTR0. DTR0 must therefore be loaded
        /// (dalicmdSpecial.DTR0) before such a command, or the command uses whatever DTR0 last
        /// held.
        /// </summary>
        SET_OPERATION_MODE_DTR0 = 35,// DA0=35
        RESET_MEMORY_BANK_DTR0 = 36,// DA0=36
        IDENTIFY_DEVICE_DTR0 = 37,// DA0=37
        Cmd38_RESERVED = 38,// DA0=38
        Cmd39_RESERVED = 39,// DA0=39
        Cmd40_RESERVED = 40,// DA0=40
        Cmd41_RESERVED = 41,// DA0=41
        SET_MAX_LEVEL_DTR0 = 42,// DA0=42
        SET_MIN_LEVEL_DTR0 = 43,// DA0=43
        SET_SYSTEM_FAILURE_LEVEL_DTR0 = 44,// DA0=44
        SET_POWER_ON_LEVEL_DTR0 = 45,// DA0=45
        SET_FADE_TIME_DTR0 = 46,// DA0=46
        SET_FADE_RATE_DTR0 = 47,// DA0=47
        SET_EXTENDED_FADE_TIME_DTR0 = 48,// DA0=48
        Cmd49_RESERVED = 49,// DA0=49
        Cmd50_RESERVED = 50,// DA0=50
        Cmd51_RESERVED = 51,// DA0=51
        Cmd52_RESERVED = 52,// DA0=52
        Cmd53_RESERVED = 53,// DA0=53
        Cmd54_RESERVED = 54,// DA0=54
        Cmd55_RESERVED = 55,// DA0=55
        Cmd56_RESERVED = 56,// DA0=56
        Cmd57_RESERVED = 57,// DA0=57
        Cmd58_RESERVED = 58,// DA0=58
        Cmd59_RESERVED = 59,// DA0=59
        Cmd60_RESERVED = 60,// DA0=60
        Cmd61_RESERVED = 61,// DA0=61
        Cmd62_RESERVED = 62,// DA0=62
        Cmd63_RESERVED = 63,// DA0=63
        /// <summary>
        /// Scene stores are 64 plus the scene index. For example, SET_SCENE_F_DTR0 is 64 + 15 = 79.
        /// </summary>
        SET_SCENE_0_DTR0 = 64,// DA0=64
        SET_SCENE_1_DTR0 = 65,// DA0=65
        SET_SCENE_2_DTR0 = 66,// DA0=66
        SET_SCENE_3_DTR0 = 67,// DA0=67
        SET_SCENE_4_DTR0 = 68,// DA0=68
        SET_SCENE_5_DTR0 = 69,// DA0=69
        SET_SCENE_6_DTR0 = 70,// DA0=70
        SET_SCENE_7_DTR0 = 71,// DA0=71
        SET_SCENE_8_DTR0 = 72,// DA0=72
        SET_SCENE_9_DTR0 = 73,// DA0=73
        SET_SCENE_A_DTR0 = 74,// DA0=74
        SET_SCENE_B_DTR0 = 75,// DA0=75
        SET_SCENE_C_DTR0 = 76,// DA0=76
        SET_SCENE_D_DTR0 = 77,// DA0=77
        SET_SCENE_E_DTR0 = 78,// DA0=78
        SET_SCENE_F_DTR0 = 79,// DA0=79
        /// <summary>
        /// Scene removals are 80 plus the scene index, from 80 for scene 0 to 95 for scene F.
        /// </summary>
        REMOVE_FROM_SCENE_0 = 80,// DA0=80
        REMOVE_FROM_SCENE_1 = 81,// DA0=81
        REMOVE_FROM_SCENE_2 = 82,// DA0=82
        REMOVE_FROM_SCENE_3 = 83,// DA0=83
        REMOVE_FROM_SCENE_4 = 84,// DA0=84
        REMOVE_FROM_SCENE_5 = 85,// DA0=85
        REMOVE_FROM_SCENE_6 = 86,// DA0=86
        REMOVE_FROM_SCENE_7 = 87,// DA0=87
        REMOVE_FROM_SCENE_8 = 88,// DA0=88
        REMOVE_FROM_SCENE_9 = 89,// DA0=89
        REMOVE_FROM_SCENE_A = 90,// DA0=90
        REMOVE_FROM_SCENE_B = 91,// DA0=91
        REMOVE_FROM_SCENE_C = 92,// DA0=92
        REMOVE_FROM_SCENE_D = 93,// DA0=93
        REMOVE_FROM_SCENE_E = 94,// DA0=94
        REMOVE_FROM_SCENE_F = 95,// DA0=95
        /// <summary>
        /// A group index from 0 to 15 maps to 96 plus the index. For example, ADD_TO_GROUP_F is 96
        /// + 15 = 111.
        /// </summary>
        ADD_TO_GROUP_0 = 96,// DA0=96
        ADD_TO_GROUP_1 = 97,// DA0=97
        ADD_TO_GROUP_2 = 98,// DA0=98
        ADD_TO_GROUP_3 = 99,// DA0=99
        ADD_TO_GROUP_4 = 100,// DA0=100
        ADD_TO_GROUP_5 = 101,// DA0=101
        ADD_TO_GROUP_6 = 102,// DA0=102
        ADD_TO_GROUP_7 = 103,// DA0=103
        ADD_TO_GROUP_8 = 104,// DA0=104
        ADD_TO_GROUP_9 = 105,// DA0=105
        ADD_TO_GROUP_A = 106,// DA0=106
        ADD_TO_GROUP_B = 107,// DA0=107
        ADD_TO_GROUP_C = 108,// DA0=108
        ADD_TO_GROUP_D = 109,// DA0=109
        ADD_TO_GROUP_E = 110,// DA0=110
        ADD_TO_GROUP_F = 111,// DA0=111
        /// <summary>
        /// Group removals are 112 plus the group index, from 112 for group 0 to 127 for group F.
        /// </summary>
        REMOVE_FROM_GROUP_0 = 112,// DA0=112
        REMOVE_FROM_GROUP_1 = 113,// DA0=113
        REMOVE_FROM_GROUP_2 = 114,// DA0=114
        REMOVE_FROM_GROUP_3 = 115,// DA0=115
        REMOVE_FROM_GROUP_4 = 116,// DA0=116
        REMOVE_FROM_GROUP_5 = 117,// DA0=117
        REMOVE_FROM_GROUP_6 = 118,// DA0=118
        REMOVE_FROM_GROUP_7 = 119,// DA0=119
        REMOVE_FROM_GROUP_8 = 120,// DA0=120
        REMOVE_FROM_GROUP_9 = 121,// DA0=121
        REMOVE_FROM_GROUP_A = 122,// DA0=122
        REMOVE_FROM_GROUP_B = 123,// DA0=123
        REMOVE_FROM_GROUP_C = 124,// DA0=124
        REMOVE_FROM_GROUP_D = 125,// DA0=125
        REMOVE_FROM_GROUP_E = 126,// DA0=126
        REMOVE_FROM_GROUP_F = 127,// DA0=127
        STORE_THE_DTR_AS_SHORT_ADDRESS = 128,// DA0=128
        ENABLE_WRITE_MEMORY = 129,// DA0=129
        Cmd130_RESERVED = 130,// DA0=130
        Cmd131_RESERVED = 131,// DA0=131
        Cmd132_RESERVED = 132,// DA0=132
        Cmd133_RESERVED = 133,// DA0=133
        Cmd134_RESERVED = 134,// DA0=134
        Cmd135_RESERVED = 135,// DA0=135
        Cmd136_RESERVED = 136,// DA0=136
        Cmd137_RESERVED = 137,// DA0=137
        Cmd138_RESERVED = 138,// DA0=138
        Cmd139_RESERVED = 139,// DA0=139
        Cmd140_RESERVED = 140,// DA0=140
        Cmd141_RESERVED = 141,// DA0=141
        Cmd142_RESERVED = 142,// DA0=142
        Cmd143_RESERVED = 143,// DA0=143
        QUERY_STATUS = 144,// DA0=144
        QUERY_CONTROL_GEAR_PRESENT = 145,// DA0=145
        QUERY_LAMP_FAILURE = 146,// DA0=146
        QUERY_LAMP_POWER_ON = 147,// DA0=147
        QUERY_LIMIT_ERROR = 148,// DA0=148
        QUERY_RESET_STATE = 149,// DA0=149
        QUERY_MISSING_SHORT_ADDRESS = 150,// DA0=150
        QUERY_VERSION_NUMBER = 151,// DA0=151
        QUERY_CONTENT_DTR0 = 152,// DA0=152
        QUERY_DEVICE_TYPE = 153,// DA0=153
        QUERY_PHYSICAL_MINIMUM = 154,// DA0=154
        QUERY_POWER_FAILURE9B = 155,// DA0=155
        QUERY_CONTENT_DTR1 = 156,// DA0=156
        QUERY_CONTENT_DTR2 = 157,// DA0=157
        QUERY_OPERATION_MODE = 158,// DA0=158
        QUERY_LIGHT_SOURCE_TYPE = 159,// DA0=159
        QUERY_ACTUAL_LEVEL = 160,// DA0=160
        QUERY_MAX_LEVEL = 161,// DA0=161
        QUERY_MIN_LEVEL = 162,// DA0=162
        QUERY_POWER_ON_LEVEL = 163,// DA0=163
        QUERY_SYSTEM_FAILURE_LEVEL = 164,// DA0=164
        QUERY_FADE_TIME__FADE_RATE = 165,// DA0=165
        QUERY_MANUFACTURER_SPECIFIC_MODE = 166,// DA0=166
        QUERY_NEXT_DEVICE_TYPE = 167,// DA0=167
        QUERY_EXTENDED_FADE_TIME = 168,// DA0=168
        Cmd169_RESERVED = 169,// DA0=169
        QUERY_CONTROL_GEAR_FAILURE = 170,// DA0=170
        Cmd171_RESERVED = 171,// DA0=171
        Cmd172_RESERVED = 172,// DA0=172
        Cmd173_RESERVED = 173,// DA0=173
        Cmd174_RESERVED = 174,// DA0=174
        Cmd175_RESERVED = 175,// DA0=175
        /// <summary>
        /// Scene level queries are 176 plus the scene index. From 10 on, these names use decimal
        /// suffixes, so QUERY_SCENE_10_LEVEL (186) is the same scene as GO_TO_SCENE_A.
        /// </summary>
        QUERY_SCENE_0_LEVEL = 176,// DA0=176
        QUERY_SCENE_1_LEVEL = 177,// DA0=177
        QUERY_SCENE_2_LEVEL = 178,// DA0=178
        QUERY_SCENE_3_LEVEL = 179,// DA0=179
        QUERY_SCENE_4_LEVEL = 180,// DA0=180
        QUERY_SCENE_5_LEVEL = 181,// DA0=181
        QUERY_SCENE_6_LEVEL = 182,// DA0=182
        QUERY_SCENE_7_LEVEL = 183,// DA0=183
        QUERY_SCENE_8_LEVEL = 184,// DA0=184
        QUERY_SCENE_9_LEVEL = 185,// DA0=185
        QUERY_SCENE_10_LEVEL = 186,// DA0=186
        QUERY_SCENE_11_LEVEL = 187,// DA0=187
        QUERY_SCENE_12_LEVEL = 188,// DA0=188
        QUERY_SCENE_13_LEVEL = 189,// DA0=189
        QUERY_SCENE_14_LEVEL = 190,// DA0=190
        QUERY_SCENE_15_LEVEL = 191,// DA0=191
        /// <summary>
        /// Two queries cover all 16 groups. QUERY_GROUPS_0_7 covers groups 0 to 7, and
        /// QUERY_GROUPS_8_15 covers groups 8 to 15.
        /// </summary>
        QUERY_GROUPS_0_7 = 192,// DA0=192
        QUERY_GROUPS_8_15 = 193,// DA0=193
        QUERY_RANDOM_ADDRESS_H = 194,// DA0=194
        QUERY_RANDOM_ADDRESS_M = 195,// DA0=195
        QUERY_RANDOM_ADDRESS_L = 196,// DA0=196
        READ_MEMORY_LOCATION_DTR0_DTR1 = 197,// DA0=197
        Cmd198_RESERVED = 198,// DA0=198
        Cmd199_RESERVED = 199,// DA0=199
        Cmd200_RESERVED = 200,// DA0=200
        Cmd201_RESERVED = 201,// DA0=201
        Cmd202_RESERVED = 202,// DA0=202
        Cmd203_RESERVED = 203,// DA0=203
        Cmd204_RESERVED = 204,// DA0=204
        Cmd205_RESERVED = 205,// DA0=205
        Cmd206_RESERVED = 206,// DA0=206
        Cmd207_RESERVED = 207,// DA0=207
        Cmd208_RESERVED = 208,// DA0=208
        Cmd209_RESERVED = 209,// DA0=209
        Cmd210_RESERVED = 210,// DA0=210
        Cmd211_RESERVED = 211,// DA0=211
        Cmd212_RESERVED = 212,// DA0=212
        Cmd213_RESERVED = 213,// DA0=213
        Cmd214_RESERVED = 214,// DA0=214
        Cmd215_RESERVED = 215,// DA0=215
        Cmd216_RESERVED = 216,// DA0=216
        Cmd217_RESERVED = 217,// DA0=217
        Cmd218_RESERVED = 218,// DA0=218
        Cmd219_RESERVED = 219,// DA0=219
        Cmd220_RESERVED = 220,// DA0=220
        Cmd221_RESERVED = 221,// DA0=221
        Cmd222_RESERVED = 222,// DA0=222
        Cmd223_RESERVED = 223,// DA0=223
        /// <summary>
        /// These names follow the byte value. They exist only so that 224 to 254 still have
        /// members.
        /// </summary>
        DT255_command_224_undefined = 224,// undefined // DA0=224
        DT255_command_225_undefined = 225,// DA0=225
        DT255_command_226_undefined = 226,// DA0=226
        DT255_command_227_undefined = 227,// DA0=227
        DT255_command_228_undefined = 228,// DA0=228
        DT255_command_229_undefined = 229,// DA0=229
        DT255_command_230_undefined = 230,// DA0=230
        DT255_command_231_undefined = 231,// DA0=231
        DT255_command_232_undefined = 232,// DA0=232
        DT255_command_233_undefined = 233,// DA0=233
        DT255_command_234_undefined = 234,// DA0=234
        DT255_command_235_undefined = 235,// DA0=235
        DT255_command_236_undefined = 236,// DA0=236
        DT255_command_237_undefined = 237,// DA0=237
        DT255_command_238_undefined = 238,// DA0=238
        DT255_command_239_undefined = 239,// DA0=239
        DT255_command_240_undefined = 240,// DA0=240
        DT255_command_241_undefined = 241,// DA0=241
        DT255_command_242_undefined = 242,// DA0=242
        DT255_command_243_undefined = 243,// DA0=243
        DT255_command_244_undefined = 244,// DA0=244
        DT255_command_245_undefined = 245,// DA0=245
        DT255_command_246_undefined = 246,// DA0=246
        DT255_command_247_undefined = 247,// DA0=247
        DT255_command_248_undefined = 248,// DA0=248
        DT255_command_249_undefined = 249,// DA0=249
        DT255_command_250_undefined = 250,// DA0=250
        DT255_command_251_undefined = 251,// DA0=251
        DT255_command_252_undefined = 252,// DA0=252
        DT255_command_253_undefined = 253,// DA0=253
        DT255_command_254_undefined = 254,// DA0=254
        QUERY_EXTENDED_VERSION_NUMBER = 255 // DA0=255
    }

    /// <summary>
    /// These values overlap DaliCmd; for example, 161 is TERMINATE here but QUERY_MAX_LEVEL there.
    /// A byte on its own does not show which enum it belongs to, so never cast a value from one
    /// enum to the other. Most values step by 2 from 161, and the even values 166, 168 and 198 sit
    /// between them.
    /// </summary>
    public enum dalicmdSpecial
    {
        TERMINATE = 161,// DA0=161
        /// <summary>
        /// This loads DTR0 for the DaliCmd members ending in DTR0. Those members read whatever DTR0
        /// currently holds, so send this first.
        /// </summary>
        DTR0 = 163,// DA0=163
        INITIALIZE_all = 165,// DA0=165
        undefined = 166,// DA0=166
        RANDOMIZE = 167,// DA0=167
        undefined168 = 168,// DA0=168
        COMPARE = 169,// DA0=169
        WITHDRAW = 171,// DA0=171
        PING = 173,// DA0=173
        /// <summary>
        /// In this name, and in Cmd271_RESERVED and Cmd277_RESERVED, the number differs from the
        /// value. Go by the values, which are 175, 191 and 203.
        /// </summary>
        Cmd263_RESERVED = 175,// DA0=175
        SEARCHADDRH = 177,// DA0=177
        SEARCHADDRM = 179,// DA0=179
        SEARCHADDRL = 181,// DA0=181
        PROGRAM_SHORT_ADDRESS = 183,// DA0=183
        VERIFY_SHORT_ADDRESS = 185,// DA0=185
        QUERY_SHORT_ADDRESS = 187,// DA0=187
        PHYSICAL_SELECTION_DALI_v1 = 189,// DA0=189
        Cmd271_RESERVED = 191,// DA0=191
        ENABLE_DEVICE_TYPE = 193,// DA0=193
        /// <summary>
        /// DTR1 and DTR2 are loaded the same way as DTR0, for the queries and memory commands that
        /// name them.
        /// </summary>
        DTR1 = 195,// DA0=195
        DTR2 = 197,// DA0=197
        undefined198 = 198,// DA0=198
        WRITE_MEMORY_LOCATION = 199,// DA0=199
        WRITE_MEMORY_LOCATION_NO_REPLY = 201,// DA0=201
        Cmd277_RESERVED = 203// DA0=203
    };

}
