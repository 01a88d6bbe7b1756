#!/usr/bin/env bash
# Starts the program on this machine: builds it, starts the stand-ins of stubs/ (SQL Server on
# 127.0.0.1:14330, the sign-in service on 127.0.0.1:18080) and then the program under Mono.
set -euo pipefail
cd "$(dirname "$0")"
raiz=$(pwd)

dotnet build -v q -nologo >/dev/null
mkdir -p run

# The ERP's INI, pointing at the SQL Server stand-in (pick it with Localizar at the first start).
[ -f run/ERP.ini ] || printf '[Banco de Dados]\r\nServidor=127.0.0.1,14330\r\nBanco=ERP\r\nUsuário=sa\r\nSenha=S3nha!\r\n\r\n[Miscelanea]\r\nLogin=\r\n' | iconv -f UTF-8 -t WINDOWS-1252 > run/ERP.ini

stub() { # $1 = project of stubs/, then its arguments; waits for its "listening" line
  local nome=$1; shift
  dotnet "stubs/$nome/bin/Debug/net10.0/$nome.dll" "$@" > "run/$nome.log" 2>&1 &
  until grep -q listening "run/$nome.log"; do kill -0 $! 2>/dev/null || { cat "run/$nome.log"; exit 1; }; sleep 0.2; done
}
trap 'kill $(jobs -p) 2>/dev/null || true' EXIT
stub TdsServer --port 14330 --user sa --password 'S3nha!' --database ERP --file run/erp.db \
  --schema db/schema.sql --seed stubs/seed.sql \
  --linked HUMANUS..HMDB=run/humanus.db --linked-schema stubs/humanus-schema.sql
stub SignInServer --port 18080 --email admin@empresa.example --password 'Admin#2024'

# The sign-in service's address points at the stand-in.
sed -i 's#https://login.empresa.example/#http://127.0.0.1:18080/#' src/bin/Debug/NorsaLor.exe.config

cd src/bin/Debug
export LANG=pt_BR.UTF-8 MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then mono NorsaLor.exe; else xvfb-run -a -s "-screen 0 1280x1024x24" mono NorsaLor.exe; fi
