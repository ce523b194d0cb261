# Starts the reader's stand-ins; installs nothing (.ci/run installs the Debian packages). Source it from
# the project root: it leaves LD_PRELOAD and LD_LIBRARY_PATH set for the program and the tests.
#   pcscd (Debian) with vsmartcard's virtual reader, which ReaderSim joins as its card;
#   stubs/ReaderSim, the reader on 127.0.0.1 (TCP 6001, UDP search 6000);
#   socat, a pseudo-terminal at /dev/ttyUSB0 joined to the reader's TCP port (serial mode);
#   stubs/build/ptyserial.so (LD_PRELOAD) and libWinSCard.so (on LD_LIBRARY_PATH).
stubs=$(pwd)/stubs
mkdir -p "$stubs/build"
gcc -shared -fPIC -O2 -o "$stubs/build/ptyserial.so" "$stubs/ptyserial.c" -ldl
gcc -shared -fPIC -O2 -o "$stubs/build/libWinSCard.so" "$stubs/winscard.c" -ldl
dotnet build -nologo -v q "$stubs/ReaderSim" -o "$stubs/build/sim" >/dev/null
pgrep -x pcscd >/dev/null || pcscd
pkill -f ReaderSim.exe || true; pkill -f ttyUSB0 || true; sleep 0.5
mono "$stubs/build/sim/ReaderSim.exe" >"$stubs/build/sim.log" 2>&1 &
# ignoreeof keeps socat and its link when the program closes the port, for the next open.
socat pty,link=/dev/ttyUSB0,raw,echo=0,ignoreeof tcp:127.0.0.1:6001,retry=40,interval=0.25 >/dev/null 2>&1 &
sleep 2
export LD_PRELOAD=$stubs/build/ptyserial.so LD_LIBRARY_PATH=$stubs/build${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
