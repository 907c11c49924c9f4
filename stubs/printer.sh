#!/bin/sh
# Readies a printer for Print and Print Preview, which Mono refuses without one: Debian's CUPS
# with its cups-pdf driver, as a printer named PDF that is the default. PDFs land in the
# cups-pdf output folder. Starts cupsd only when it is not running.
pgrep -x cupsd > /dev/null || cupsd
for i in $(seq 50); do lpstat -r > /dev/null 2>&1 && break; sleep 0.2; done
lpstat -p PDF > /dev/null 2>&1 || lpadmin -p PDF -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd -E
lpadmin -d PDF
