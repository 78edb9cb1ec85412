/*
 * Stand-in for the Xbox pad driver (XInput), built with gcc as xinput1_4.dll beside the host's and
 * the tests' assemblies. It keeps four pads' states and answers XInputGetState from them; a pad is
 * not connected until the host sets it with XInputStandInSetState.
 */
#include <stdint.h>

typedef struct {
    uint16_t wButtons;
    uint8_t bLeftTrigger, bRightTrigger;
    int16_t sThumbLX, sThumbLY, sThumbRX, sThumbRY;
} XINPUT_GAMEPAD;

typedef struct {
    uint32_t dwPacketNumber;
    XINPUT_GAMEPAD Gamepad;
} XINPUT_STATE;

#define ERROR_SUCCESS 0u
#define ERROR_BAD_ARGUMENTS 160u
#define ERROR_DEVICE_NOT_CONNECTED 1167u

static XINPUT_STATE pads[4];
static int connected[4];

uint32_t XInputGetState(uint32_t pad, XINPUT_STATE *state)
{
    if (pad >= 4 || !state) return ERROR_BAD_ARGUMENTS;
    if (!connected[pad]) return ERROR_DEVICE_NOT_CONNECTED;
    *state = pads[pad];
    return ERROR_SUCCESS;
}

/* The host's pad command: connects the pad and sets its buttons and left stick. */
void XInputStandInSetState(uint32_t pad, uint16_t buttons, int16_t leftX, int16_t leftY)
{
    if (pad >= 4) return;
    connected[pad] = 1;
    pads[pad].dwPacketNumber++;
    pads[pad].Gamepad.wButtons = buttons;
    pads[pad].Gamepad.sThumbLX = leftX;
    pads[pad].Gamepad.sThumbLY = leftY;
}
