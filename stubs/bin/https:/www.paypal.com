#!/bin/sh
# Stand-in for the device's browser: Mono looks the donation page's URL up as a program on PATH, so it lands here.
echo "browser: opening https://www.paypal.com $*"
