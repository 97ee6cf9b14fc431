#!/bin/sh
# Stand-in for blite.bat, the block inserter (an outside program): it inserts nothing, it only
# appends the .smc path it was given, and the lines of the .blt beside it, to blite.log beside itself.
log="$(dirname "$0")/blite.log"
echo "$1" >> "$log"
cat "${1%.*}.blt" >> "$log"
