#!/usr/bin/env python3
"""Writes the placeholder XACT files that cSound opens: gizmo3.xgs (global settings), SE.xwb and
BGM.xwb (wave banks of silent 16-bit mono PCM) and SE.xsb (the sound bank with every cue cSound
plays). Run it in this folder to make them again."""
import struct

RATE = 22050
SE_CUES = ["gz_title_select", "gz_title_start", "gz_readygo", "gz_star_appear", "gz_water_flow",
           "gz_water_end", "gz_move", "gz_roll", "gz_drop", "gz_getStar", "gz_block",
           "gz_gizmo_blow", "gz_erase_block", "gz_comboBonus1", "gz_comboBonus2", "gz_all_clear",
           "gz_gizmo_clear", "gz_pause", "gz_stock_block", "gz_stock_gizmo", "gz_win", "gz_lose"]
BGM_CUES = ["gz_bgm_chinju", "gz_bgm_main1", "gz_bgm_jazz"]
CATEGORIES = ["Global", "Default", "Music"]
# name, flags (1 public, 4 cue instance), initial, minimum, maximum
VARIABLES = [("Distance", 5, 0.0, 0.0, 3.4e38),
             ("OrientationAngle", 5, 0.0, -180.0, 180.0),
             ("Volume", 5, 127.0, 0.0, 127.0)]
ZERO_DB = 0xB4  # volume byte for 0 dB


def settings():
    cat_names = b"".join(n.encode() + b"\0" for n in CATEGORIES)
    var_names = b"".join(v[0].encode() + b"\0" for v in VARIABLES)
    cats = b"".join(struct.pack("<BHHBHBB", 0xFF, 0, 0, 0, 0xFFFF if i == 0 else 0, ZERO_DB, 2)
                    for i in range(len(CATEGORIES)))
    variables = b"".join(struct.pack("<Bfff", f, init, lo, hi) for _, f, init, lo, hi in VARIABLES)
    header_size = 77
    cats_off = header_size
    vars_off = cats_off + len(cats)
    cat_names_off = vars_off + len(variables)
    var_names_off = cat_names_off + len(cat_names)
    header = b"XGSF" + struct.pack("<HHHIIB", 46, 42, 0, 0, 0, 1)
    header += struct.pack("<HHHHHHH", len(CATEGORIES), len(VARIABLES), 0, 0, 0, 0, 0)
    header += struct.pack("<11I", cats_off, vars_off, 0, 0, 0, 0, cat_names_off, var_names_off, 0, 0, 0)
    assert len(header) == header_size
    return header + cats + variables + cat_names + var_names


def wave_bank(name, seconds):
    waves = [bytes(int(RATE * s) * 2) for s in seconds]
    fmt = 0 | (1 << 2) | (RATE << 5) | (2 << 23) | (1 << 31)  # PCM, mono, rate, block align 2, 16 bit
    bank_data = struct.pack("<ii64siiiiq", 0, len(waves), name.encode(), 24, 0, 4, 0, 0)
    meta, data = b"", b""
    for w in waves:
        meta += struct.pack("<iIiiii", 0, fmt, len(data), len(w), 0, 0)
        data += w
    header_size = 52
    segments = [(header_size, len(bank_data)), (header_size + len(bank_data), len(meta)), (0, 0), (0, 0),
                (header_size + len(bank_data) + len(meta), len(data))]
    header = b"WBND" + struct.pack("<ii", 46, 44) + b"".join(struct.pack("<ii", o, l) for o, l in segments)
    return header + bank_data + meta + data


def sound_bank():
    cues = SE_CUES + BGM_CUES
    cue_names = b"".join(c.encode() + b"\0" for c in cues)
    bank_names = b"".join(struct.pack("<64s", n) for n in (b"SE", b"BGM"))
    header_size = 74
    bank_names_off = header_size
    cue_names_off = bank_names_off + len(bank_names)
    simple_off = cue_names_off + len(cue_names)
    sounds_off = simple_off + 5 * len(cues)
    sounds, offsets = b"", []
    for c in cues:
        offsets.append(sounds_off + len(sounds))
        if c in SE_CUES:  # simple sound: track 0 of bank 0
            sounds += struct.pack("<BHBhBHHB", 0, 1, ZERO_DB, 0, 0, 0, 0, 0)
        else:  # complex sound, one clip whose play-wave event loops for ever
            clip_off = offsets[-1] + 10 + 9
            sounds += struct.pack("<BHBhBHB", 1, 2, ZERO_DB, 0, 0, 0, 1)
            sounds += struct.pack("<BIHH", ZERO_DB, clip_off, 0, 0)
            sounds += struct.pack("<BIHBBHBBHH", 1, 1, 0, 0, 0, BGM_CUES.index(c), 1, 255, 0, 0)
    simple = b"".join(struct.pack("<BI", 0, o) for o in offsets)
    header = b"SDBK" + struct.pack("<HHHIIB", 46, 43, 0, 0, 0, 1)
    header += struct.pack("<HHHHBHHH", len(cues), 0, 0, len(cues), 2, len(cues), len(cue_names), 0)
    header += struct.pack("<10I", simple_off, 0, cue_names_off, 0, 0, 0, bank_names_off, 0, 0, sounds_off)
    assert len(header) == header_size
    return header + bank_names + cue_names + simple + sounds


for file, data in [("gizmo3.xgs", settings()), ("SE.xwb", wave_bank("SE", [0.1])),
                   ("BGM.xwb", wave_bank("BGM", [1.0, 1.0, 1.0])), ("SE.xsb", sound_bank())]:
    with open(file, "wb") as f:
        f.write(data)
