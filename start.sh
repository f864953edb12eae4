#!/usr/bin/env bash
# Builds the gateway and the TAP Assistant stand-in, makes the gateway's certificate where there is none,
# starts the stand-in for the current user (remote desktop port 3389) and the gateway from its output folder.
set -e
cd "$(dirname "$0")"
dotnet build stubs/TAPAssistant/TAPAssistant.csproj -v q -nologo
stubs/TAPAssistant/bin/Debug/net10.0/TAPAssistant &
trap "kill $!" EXIT
cd src/bin/Debug/net10.0
[ -f x509cert.pfx ] || dotnet dev-certs https -ep x509cert.pfx -p "<certificate-password>"
./BririLor "$@"
