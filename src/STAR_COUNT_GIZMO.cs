/*
 * Assigns fixed unsigned 16-bit values to four difficulty names and VS.
 */
using System;

namespace Xbox360Game
{
    enum STAR_COUNT_GIZMO : UInt16
    {
        EASY = 100,
        NORMAL = 200,
        HARD = 300,
        HELL = 400,
        VS = 50
    }
}
