/* Stand-in for inpout32.dll (the Windows port I/O driver) and the laptop's embedded controller (EC)
   behind it, for machines without either. Built by src/VelvirexEcRw/VelvirexEcRw.csproj as inpout32.dll.so.
   Port 108 (0x6C): command 0x80 read / 0x81 write; status bit 0 output buffer full, bit 1 input
   buffer full (only while $EC_BUSY is set: the EC stays busy).
   Port 104 (0x68): address, then the value to write, or the value read.
   EC RAM: 256 bytes in the file $EC_RAM_FILE (default ec_ram.bin in the working directory). */
#include <stdio.h>
#include <stdlib.h>

static unsigned int command, bytes, address, output, outputFull;

static FILE *OpenRam(void)
{
    static const unsigned char zero[256];
    const char *path = getenv("EC_RAM_FILE");
    if (path == NULL) path = "ec_ram.bin";
    FILE *ram = fopen(path, "r+b");
    if (ram == NULL && (ram = fopen(path, "w+b")) != NULL) fwrite(zero, 1, sizeof zero, ram);
    fseek(ram, address, SEEK_SET);
    return ram;
}

unsigned int IsInpOutDriverOpen(void) { return 1; }

void Out32(unsigned int port, unsigned int data)
{
    FILE *ram;
    if (port == 108) { command = data; bytes = 0; return; }
    if (port != 104) return;
    if (bytes++ == 0) address = data & 0xFF;
    if (command == 0x80 && bytes == 1) { ram = OpenRam(); output = fgetc(ram); outputFull = 1; fclose(ram); }
    if (command == 0x81 && bytes == 2) { ram = OpenRam(); fputc(data & 0xFF, ram); fclose(ram); }
}

unsigned char Inp32(unsigned int port)
{
    if (port == 108) return outputFull | (getenv("EC_BUSY") ? 0x02 : 0);
    if (port == 104) { outputFull = 0; return output; }
    return 0xFF;
}
